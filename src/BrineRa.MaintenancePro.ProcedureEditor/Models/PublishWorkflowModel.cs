/*
 * Publishes the open procedure to a remote workflow service, either as a new workflow or as a new
 * version of an existing one, from a modal window. ExecuteAsync checks validity, logs in and opens
 * the window. The window then drives this model: load workflows and options, select one, then
 * create or update. Both publish paths run the same pipeline: zip the procedure to a temp file,
 * open an upload job, post the file in blocks, poll until the server finishes processing, then
 * post the workflow. Every step sets PublishWorkflowState, and each state change calls the
 * window's SetFormMode, so the window must exist before any step runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Models.Workflow;
using BrineRa.MaintenancePro.ProcedureEditor.Publishing;
using Newtonsoft.Json;
namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    public class PublishWorkflowModel : ViewModelBase
    {
        private const string WorkflowApiEndpoint = "workflows/v2";
        private const string UploadApiEndpoint = "workflows/v2/upload";
        private const string BearerScheme = "Bearer";
        /// <summary>
        /// Delay between status checks of a processing upload job, in milliseconds.
        /// </summary>
        private const int WorkflowProcessingPollTimeMs = 500;
        /// <summary>
        /// These values are only keys for the switch in ShowAlert, which picks the message text and
        /// icon. An id with no case shows nothing.
        /// </summary>
        private const int AlertIdFailedToGetWorkflows = 0;
        private const int AlertIdFailedToGetWorkflowOptions = 1;
        private const int AlertIdFailedToGetJobId = 2;
        private const int AlertIdFailedToUploadBlock = 3;
        private const int AlertIdFailedToCheckProcessingState = 4;
        private const int AlertIdFailedToPublishWorkflow = 5;
        private const int AlertIdFailedToProcessWorkflow = 6;
        private const int AlertIdPublishedWorkflow = 7;
        private const int AlertIdUpdatedWorkflow = 8;
        private const int AlertIdFailedToUpdateWorkflow = 9;
        private const int AlertIdHttpRequestError = 10;
        /// <summary>
        /// Sent to the server as the job's block size and also used as the read buffer length, so
        /// each posted block except the last is exactly this many bytes (102400).
        /// </summary>
        private const int BlockSize = 100 * 1024; // 100kB

        private LoginModel _loginModel;
        /// <summary>
        /// Created in ExecuteAsync. The PublishWorkflowState setter and the upload progress loop
        /// both call into it, so neither may run before ExecuteAsync has assigned it.
        /// </summary>
        private PublishWorkflowWindow _publishWorkflowWindow;
        /// <summary>
        /// Set only by GetWorkflowListAsync and holds only non-archived workflows.
        /// GetDescriptionForWorkflowByWorkflowId reads it, so the list must have been loaded first.
        /// </summary>
        private List<WorkflowModel> _workflowList;
        private Procedure _procedure;
        private PublishWorkflowState _publishWorkflowState;

        public bool CanPublish { get; private set; }

        public IDictionary<Guid, string> Workflows { get; private set; }

        public Guid? SelectedWorkflowId { get; private set; }

        public bool CanPublishToLive { get; private set; }

        public PublishWorkflowState PublishWorkflowState
        {
            get => _publishWorkflowState;
            // Every assignment, even to the same value, makes the window re-read the state and
            // switch its form mode. The window is therefore refreshed at each pipeline step.
            set
            {
                _publishWorkflowState = value;
                _publishWorkflowWindow.SetFormMode();
            }
        }

        /// <summary>
        /// Rises by a fixed increment after each block the server accepts during
        /// ChunkAndUploadFileAsync. It is reset to 0 at the start of every upload.
        /// </summary>
        public double UploadPercentage { get; private set; }

        /// <summary>
        /// isValid becomes CanPublish, which ExecuteAsync checks before doing any login or network
        /// work.
        /// </summary>
        public PublishWorkflowModel(Procedure procToPublish, bool isValid)
        {
            CanPublish = isValid;
            _procedure = procToPublish;
        }

        /// <summary>
        /// Returns only after the modal dialog has closed, because ShowDialog blocks until then. An
        /// invalid procedure gets a warning and stops here, before any login.
        /// </summary>
        public async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!CanPublish)
            {
                MessageBox.Show("Fix validation errors before publishing", "Workflow", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }
            _loginModel = new LoginModel();

            await _loginModel.LoginAsync(cancellationToken);

            // A missing or empty token after login ends the flow silently; no window is shown.
            if (string.IsNullOrEmpty(_loginModel.AccessToken))
            {
                return;
            }

            // The window must be assigned before PublishWorkflowState is set, because the state
            // setter calls SetFormMode on it.
            _publishWorkflowWindow = new PublishWorkflowWindow(this);

            PublishWorkflowState = PublishWorkflowState.Loading;

            _publishWorkflowWindow.ShowDialog();
        }

        /// <summary>
        /// Returns false after showing an alert if either request fails with HttpRequestException.
        /// Workflows are loaded first, so a failed list request skips the options request entirely.
        /// On success, Workflows and CanPublishToLive are both set.
        /// </summary>
        public async Task<bool> PopulateWorkflowsAndOptionsAsync(CancellationToken cancellationToken)
        {
            try
            {
                Workflows = await GetWorkflowListAsync(cancellationToken);
            }
            catch (HttpRequestException ex)
            {
                ShowAlert(AlertIdFailedToGetWorkflows, ex.Message);
                return false;
            }
            
            try
            {
                var options = await GetWorkflowOptionsAsync(cancellationToken);
                CanPublishToLive = options.PublishToLive;
            }
            catch (HttpRequestException ex)
            {
                ShowAlert(AlertIdFailedToGetWorkflowOptions, ex.Message);
                return false;
            }
            

            return true;
        }

        public void WorkflowSelected(Guid? workflowId)
        {
            SelectedWorkflowId = workflowId;
        }

        /// <summary>
        /// The id must be one of the keys from the last loaded list, because the lookup runs over
        /// _workflowList.
        /// </summary>
        public string GetDescriptionForWorkflowByWorkflowId(Guid workflowId)
        {
            return _workflowList.FirstOrDefault(x => x.WorkflowId == workflowId).Description;
        }

        /// <summary>
        /// Each step runs only if the one before it succeeded, and the job id from
        /// InitializeUploadAsync is stored on the model for the later steps. Helper steps that fail
        /// with ApiException have already shown their alert and reset the state before rethrowing,
        /// so the catch here only returns. When processing reports failure, publishing and the
        /// success alert are skipped.
        /// </summary>
        public async Task CreateWorkflowAsync(UploadNewWorkflowModel uploadNewWorkflowModel, CancellationToken cancellationToken)
        {
            FileInfo workflowFileInfo = null;
            try
            {
                workflowFileInfo = await ZipWorkflowAsync(cancellationToken);

                uploadNewWorkflowModel.FileJobId = await InitializeUploadAsync(workflowFileInfo, uploadNewWorkflowModel.Name, cancellationToken);

                await UploadWorkflowAsync(workflowFileInfo, uploadNewWorkflowModel.FileJobId, cancellationToken);

                if (await ProcessWorkflowAsync(uploadNewWorkflowModel.FileJobId, cancellationToken))
                {
                    await PublishNewWorkflowAsync(uploadNewWorkflowModel, cancellationToken);
                }
                else
                {
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation during any step ends the flow with no alert and leaves the state as
                // the last step set it.
                return;
            }
            catch (ApiException)
            {
                return;
            }
            catch (HttpRequestException ex)
            {
                // An HTTP transport failure returns the window to the new-workflow editing form
                // before the error is shown.
                PublishWorkflowState = PublishWorkflowState.EditingForNewWorkflow;
                ShowAlert(AlertIdHttpRequestError, ex.Message);
                return;
            }
            finally
            {
                // The temp zip is removed however the steps end.
                if (workflowFileInfo != null) File.Delete(workflowFileInfo.FullName);
            }

            // Reached only when every step completed and nothing was caught; an early return
            // inside the try skips this.
            PublishWorkflowState = PublishWorkflowState.Published;
            ShowAlert(AlertIdPublishedWorkflow, null);
        }

        /// <summary>
        /// Follows the same pipeline as CreateWorkflowAsync, then adds a metadata step. It needs
        /// SelectedWorkflowId to be set through WorkflowSelected. That id is used in the update URL
        /// and by SelectedWorkflowId.Value, which throws if no workflow is selected.
        /// </summary>
        public async Task UpdateWorkflowAsync(UpdateWorkflowModel updateWorkflowModel, UpdateWorkflowMetadataModel updateWorkflowMetadataModel, CancellationToken cancellationToken)
        {
            // The dialog offers only Yes and No, so any answer other than No continues.
            if (MessageBox.Show("Are you sure you want to update the existing workflow?", "Update Workflow", MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                return;
            }

            FileInfo workflowFileInfo = null;
            try
            {
                workflowFileInfo = await ZipWorkflowAsync(cancellationToken);

                updateWorkflowModel.FileJobId = await InitializeUploadAsync(workflowFileInfo, updateWorkflowMetadataModel.Name, cancellationToken);
                
                await UploadWorkflowAsync(workflowFileInfo, updateWorkflowModel.FileJobId, cancellationToken);

                if (await ProcessWorkflowAsync(updateWorkflowModel.FileJobId, cancellationToken))
                {
                    await PublishUpdatedWorkflowAsync(updateWorkflowModel, cancellationToken);

                    // After the new content is posted, the workflow is fetched again. Its object
                    // id lists and tags are copied into the metadata model, so the PUT sends the
                    // server's current values for those fields together with the caller's other
                    // metadata.
                    PublishWorkflowState = PublishWorkflowState.UpdatingMetadata;
                    var workflow = await GetWorkflowAsync(SelectedWorkflowId.Value, cancellationToken);
                    UpdateWorkflowMetadataModelWithSelectedWorkflow(updateWorkflowMetadataModel, workflow);
                    await UpdateWorkflowMetadataAsync(updateWorkflowMetadataModel, cancellationToken);
                }
                else
                {
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (ApiException)
            {
                return;
            }
            catch (HttpRequestException ex)
            {
                PublishWorkflowState = PublishWorkflowState.EditingForExistingWorkflow;
                ShowAlert(AlertIdHttpRequestError, ex.Message);
                return;
            }
            finally
            {
                if (workflowFileInfo != null) File.Delete(workflowFileInfo.FullName);
            }

            PublishWorkflowState = PublishWorkflowState.Published;
            ShowAlert(AlertIdUpdatedWorkflow, null);
        }

        public string GetWorkflowTitle()
        {
            return _procedure.Title;
        }

        public string GetWorkflowDescription()
        {
            return _procedure.Description;
        }

        public string GetWorkflowVersion()
        {
            return _procedure.Version;
        }

        #region Helper Methods

        /// <summary>
        /// reason is put into the message for the failure ids that use it. The process-failed and
        /// success messages ignore it, which is why callers pass null for them.
        /// </summary>
        private void ShowAlert(int alertId, string reason)
        {
            switch (alertId)
            {
                case AlertIdFailedToGetWorkflows:
                    MessageBox.Show($"Unable to get workflows:\n\n{reason}", "Error Getting Workflows", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertIdFailedToGetWorkflowOptions:
                    MessageBox.Show($"Unable to get workflow options:\n\n{reason}", "Error Getting Workflow Options", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertIdFailedToGetJobId:
                    MessageBox.Show($"Unable to initialise workflow upload:\n\n{reason}", "Error Initialising Upload", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertIdFailedToUploadBlock:
                    MessageBox.Show($"Unable to upload workflow:\n\n{reason}", "Error Uploading Workflow", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertIdFailedToCheckProcessingState:
                    MessageBox.Show($"Error while processing workflow:\n\n{reason}", "Error Processing Workflow", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertIdFailedToPublishWorkflow:
                    MessageBox.Show($"Unable to publish workflow:\n\n{reason}", "Error Publishing Workflow", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertIdFailedToProcessWorkflow:
                    MessageBox.Show($"Unable to process workflow. Please check that the workflow is valid and try again.", "Error Processing Workflow", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertIdPublishedWorkflow:
                    MessageBox.Show($"The workflow was published successfully.", "Published Workflow", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case AlertIdUpdatedWorkflow:
                    MessageBox.Show($"The workflow was updated successfully.", "Updated Workflow", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case AlertIdFailedToUpdateWorkflow:
                    MessageBox.Show($"Unable to update workflow:\n\n{reason}", "Error Updating Workflow", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertIdHttpRequestError:
                    MessageBox.Show($"An error occurred while publishing the workflow:\n\n{reason}", "Error Publishing Workflow", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }

        /// <summary>
        /// Overwrites the four fields with the fetched workflow's values, replacing whatever the
        /// caller had set on them.
        /// </summary>
        private void UpdateWorkflowMetadataModelWithSelectedWorkflow(UpdateWorkflowMetadataModel metadataModel, WorkflowModel workflowModel)
        {
            metadataModel.ApprovalObjectIds = workflowModel.ApprovalObjectIds;
            metadataModel.DraftObjectIds = workflowModel.DraftObjectIds;
            metadataModel.LiveObjectIds = workflowModel.LiveObjectIds;
            metadataModel.Tags = workflowModel.Tags;
        }

        /// <summary>
        /// Returns the temp file for the callers to delete in their finally blocks.
        /// </summary>
        private async Task<FileInfo> ZipWorkflowAsync(CancellationToken cancellationToken)
        {
            PublishWorkflowState = PublishWorkflowState.ZippingWorkflow;
            // GetTempFileName creates an empty file on disk, and SaveZip then writes the zip into
            // that path.
            var tmpFile = Path.GetTempFileName();

            // The token only stops the task if it is cancelled before the task starts; a zip
            // already being written runs to the end.
            await Task.Run(() =>
                {
                    Publish.SaveZip(_procedure, tmpFile);
                }
                , cancellationToken);

            return new FileInfo(tmpFile);
        }

        private async Task<string> InitializeUploadAsync(FileInfo workflowFileInfo, string friendlyFileName, CancellationToken cancellationToken)
        {
            // The server is told the block size and the total byte length in advance. ".zip" is
            // appended to the caller's name to form the file name.
            var uploadJobModel = new WorkflowUploadJobModel
            {
                BlockSize = BlockSize,
                FileSize = workflowFileInfo.Length,
                FriendlyFileName = friendlyFileName + ".zip"
            };

            try
            {
                PublishWorkflowState = PublishWorkflowState.StartingUpload;
                return await GetWorkflowUploadJobIdAsync(uploadJobModel, cancellationToken);
            }
            catch (ApiException ex)
            {
                // Switches to the new-workflow editing form and shows the job-id alert. The
                // exception is then rethrown so the caller can stop the pipeline.
                PublishWorkflowState = PublishWorkflowState.EditingForNewWorkflow;
                ShowAlert(AlertIdFailedToGetJobId, ex.Message);
                throw;
            }
        }

        private async Task UploadWorkflowAsync(FileInfo workflowFileInfo, string jobId, CancellationToken cancellationToken)
        {
            try
            {
                PublishWorkflowState = PublishWorkflowState.Uploading;
                await ChunkAndUploadFileAsync(jobId, workflowFileInfo.FullName, cancellationToken);
            }
            catch (ApiException ex)
            {
                PublishWorkflowState = PublishWorkflowState.EditingForNewWorkflow;
                ShowAlert(AlertIdFailedToUploadBlock, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns true for a Completed job and false, after an alert, for a Failed job. It keeps
        /// polling while the status is anything else.
        /// </summary>
        private async Task<bool> ProcessWorkflowAsync(string jobId, CancellationToken cancellationToken)
        {
            try
            {
                PublishWorkflowState = PublishWorkflowState.Processing;

                bool? processingState = null;
                // null means the job is still running. The loop waits after every check, including
                // the final one, so a finished job still costs one more 500 ms delay before the
                // method returns.
                while (processingState == null)
                {
                    processingState = await CheckProcessingStateAsync(jobId, cancellationToken);
                    await Task.Delay(WorkflowProcessingPollTimeMs, cancellationToken);
                }

                // A Failed job is reported here and returns false instead of throwing. The callers
                // then skip publishing and the success message, and still delete the temp file.
                if (processingState == false)
                {
                    PublishWorkflowState = PublishWorkflowState.EditingForNewWorkflow;
                    ShowAlert(AlertIdFailedToProcessWorkflow, null);
                    return false;
                }

                return true;
            }
            catch (ApiException ex)
            {
                PublishWorkflowState = PublishWorkflowState.EditingForNewWorkflow;
                ShowAlert(AlertIdFailedToCheckProcessingState, ex.Message);
                throw;
            }
        }

        private async Task PublishNewWorkflowAsync(UploadNewWorkflowModel model, CancellationToken cancellationToken)
        {
            try
            {
                PublishWorkflowState = PublishWorkflowState.Publishing;
                await CreateNewWorkflowAsync(model, cancellationToken);
            }
            catch (ApiException ex)
            {
                PublishWorkflowState = PublishWorkflowState.EditingForNewWorkflow;
                ShowAlert(AlertIdFailedToPublishWorkflow, ex.Message);
                throw;
            }
        }

        private async Task PublishUpdatedWorkflowAsync(UpdateWorkflowModel model, CancellationToken cancellationToken)
        {
            try
            {
                PublishWorkflowState = PublishWorkflowState.Publishing;
                await UpdateExistingWorkflowAsync(model, cancellationToken);
            }
            catch (ApiException ex)
            {
                PublishWorkflowState = PublishWorkflowState.EditingForExistingWorkflow;
                ShowAlert(AlertIdFailedToUpdateWorkflow, ex.Message);
                throw;
            }
        }

        #endregion

        #region Web API Methods

        /// <summary>
        /// Each call builds its own HttpClient and sends the access token as a Bearer header.
        /// requestUri is resolved against GatewayUri by standard relative-URI rules, so the gateway
        /// path needs a trailing slash for the endpoint to be appended rather than replace its last
        /// segment.
        /// </summary>
        private async Task<IDictionary<Guid, string>> GetWorkflowListAsync(CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient { BaseAddress = _loginModel.OpenIdConfiguration.GatewayUri })
            {
                var requestUri = new Uri(_loginModel.OpenIdConfiguration.GatewayUri, WorkflowApiEndpoint);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerScheme, _loginModel.AccessToken);
                var response = await httpClient.GetAsync(requestUri, cancellationToken);

                // Any non-success status becomes an ApiException that carries the status code.
                if (!response.IsSuccessStatusCode)
                {
                    throw new ApiException(
                        $"Result did not have a successful status code ({response.StatusCode}).",
                        response.StatusCode);
                }

                var json = await response.Content.ReadAsStringAsync();
                // Archived workflows are dropped here, so they appear in neither the dictionary
                // nor the description lookup.
                _workflowList = JsonConvert.DeserializeObject<List<WorkflowModel>>(json)
                    .Where(x => x.IsArchived == false).ToList();

                var workflows = new Dictionary<Guid, string>();
                foreach (var workflow in _workflowList)
                {
                    // Dictionary.Add throws ArgumentException if two non-archived workflows share
                    // a WorkflowId.
                    workflows.Add(workflow.WorkflowId, workflow.Name);
                }

                return workflows;
            }
        }

        /// <summary>
        /// Fetches a single workflow by id. UpdateWorkflowAsync uses it to read the current object
        /// ids and tags before the metadata PUT.
        /// </summary>
        private async Task<WorkflowModel> GetWorkflowAsync(Guid workflowId, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient { BaseAddress = _loginModel.OpenIdConfiguration.GatewayUri })
            {
                var requestUri = new Uri(_loginModel.OpenIdConfiguration.GatewayUri, $"{WorkflowApiEndpoint}/{workflowId}");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerScheme, _loginModel.AccessToken);
                var response = await httpClient.GetAsync(requestUri, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    throw new ApiException(
                        $"Result did not have a successful status code ({response.StatusCode}).",
                        response.StatusCode);
                }

                var json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<WorkflowModel>(json);
            }
        }

        private async Task<WorkflowOptions> GetWorkflowOptionsAsync(CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient { BaseAddress = _loginModel.OpenIdConfiguration.GatewayUri })
            {
                // The response's PublishToLive flag becomes CanPublishToLive.
                var requestUri = new Uri(_loginModel.OpenIdConfiguration.GatewayUri, "workflows/v2/options");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerScheme, _loginModel.AccessToken);
                var response = await httpClient.GetAsync(requestUri, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    throw new ApiException(
                        $"Result did not have a successful status code ({response.StatusCode}).",
                        response.StatusCode);
                }

                var json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<WorkflowOptions>(json);
            }
        }

        private async Task<string> GetWorkflowUploadJobIdAsync(WorkflowUploadJobModel uploadJobModel, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient { BaseAddress = _loginModel.OpenIdConfiguration.GatewayUri })
            {
                var requestUri = new Uri(_loginModel.OpenIdConfiguration.GatewayUri, UploadApiEndpoint);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerScheme, _loginModel.AccessToken);
                var content = new StringContent(JsonConvert.SerializeObject(uploadJobModel), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(requestUri, content, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    throw new ApiException(
                        $"Result did not have a successful status code ({response.StatusCode}).",
                        response.StatusCode);
                }

                var json = await response.Content.ReadAsStringAsync();

                // Only the ID of the result is kept. It becomes the job id that names the upload
                // and status URLs.
                return JsonConvert.DeserializeObject<WorkflowUploadJobResultModel>(json).ID;
            }
        }

        /// <summary>
        /// Reads the temp file in BlockSize pieces and posts each piece to the job URL with a
        /// Content-Range header. Blocks are sent one at a time, in file order.
        /// </summary>
        private async Task ChunkAndUploadFileAsync(string jobId, string tmpFile, CancellationToken cancellationToken)
        {
            UploadPercentage = 0.0;
            using (var fs = File.Open(tmpFile, FileMode.Open))
            {
                // Each block adds the same percentage, capped at 100 for files smaller than one
                // block. For a 307200-byte file the increment is 33.33, and three blocks bring the
                // total to 100. For a 51200-byte file the ratio of 200 is capped to 100, and the
                // single block reaches 100.
                var increment = Math.Min((BlockSize / (double)fs.Length) * 100, 100);
                var buffer = new byte[BlockSize];
                var from = 0;
                int read;

                using (var httpClient = new HttpClient {BaseAddress = _loginModel.OpenIdConfiguration.GatewayUri})
                {
                    var requestUri = new Uri(_loginModel.OpenIdConfiguration.GatewayUri, $"{UploadApiEndpoint}/{jobId}");
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerScheme, _loginModel.AccessToken);

                    // ReadAsync returns 0 at end of file, which ends the loop. read can be smaller
                    // than the buffer, which happens on the last block.
                    while ((read = await fs.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                    {
                        using (var bufferContent = new ByteArrayContent(buffer, 0, read))
                        {
                            // The range is inclusive and the running offset advances by read after
                            // each block. For 307200 bytes the ranges are 0-102399, 102400-204799
                            // and 204800-307199, each sent with total length 307200.
                            bufferContent.Headers.ContentRange = new ContentRangeHeaderValue(from, from + read - 1, fs.Length);
                            var response = await httpClient.PostAsync(requestUri, bufferContent, cancellationToken);

                            if (!response.IsSuccessStatusCode)
                            {
                                throw new ApiException(
                                    $"Result did not have a successful status code ({response.StatusCode}).",
                                    response.StatusCode);
                            }

                            // Progress advances only after the server has accepted a block, and
                            // the window is told to redraw.
                            UploadPercentage += increment;
                            _publishWorkflowWindow.UpdateProgress();
                        }

                        from += read;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the job status to true for "Completed" and false for "Failed". Any other status
        /// string maps to null, which keeps ProcessWorkflowAsync polling. The comparisons are exact
        /// and case-sensitive.
        /// </summary>
        private async Task<bool?> CheckProcessingStateAsync(string jobId, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient { BaseAddress = _loginModel.OpenIdConfiguration.GatewayUri })
            {
                var requestUri = new Uri(_loginModel.OpenIdConfiguration.GatewayUri, $"{UploadApiEndpoint}/{jobId}");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerScheme, _loginModel.AccessToken);
                var response = await httpClient.GetAsync(requestUri, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    throw new ApiException(
                        $"Result did not have a successful status code ({response.StatusCode}).",
                        response.StatusCode);
                }

                var uploadJobState = JsonConvert.DeserializeObject<WorkflowUploadJobStateModel>(await response.Content.ReadAsStringAsync());

                if (uploadJobState.Status == "Completed")
                {
                    return true;
                }
                else if (uploadJobState.Status == "Failed")
                {
                    return false;
                }

                return null;
            }
        }

        /// <summary>
        /// Posts the upload model, which carries the processed job id, to the workflow collection
        /// to create the workflow.
        /// </summary>
        private async Task CreateNewWorkflowAsync(UploadNewWorkflowModel model, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient { BaseAddress = _loginModel.OpenIdConfiguration.GatewayUri })
            {
                var requestUri = new Uri(_loginModel.OpenIdConfiguration.GatewayUri, WorkflowApiEndpoint);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerScheme, _loginModel.AccessToken);
                
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(requestUri, content, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    throw new ApiException(
                        $"Result did not have a successful status code ({response.StatusCode}).",
                        response.StatusCode);
                }
            }
        }

        private async Task UpdateExistingWorkflowAsync(UpdateWorkflowModel model, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient { BaseAddress = _loginModel.OpenIdConfiguration.GatewayUri })
            {
                // The selected workflow's id forms the URL path, so WorkflowSelected must have
                // been called with a value first.
                var requestUri = new Uri(_loginModel.OpenIdConfiguration.GatewayUri, $"{WorkflowApiEndpoint}/{SelectedWorkflowId}");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerScheme, _loginModel.AccessToken);

                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(requestUri, content, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    throw new ApiException(
                        $"Result did not have a successful status code ({response.StatusCode}).",
                        response.StatusCode);
                }
            }
        }

        /// <summary>
        /// Uses PUT on the same per-workflow URL that UpdateExistingWorkflowAsync posts to. The
        /// content posted there is replaced by metadata here.
        /// </summary>
        private async Task UpdateWorkflowMetadataAsync(UpdateWorkflowMetadataModel model, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient { BaseAddress = _loginModel.OpenIdConfiguration.GatewayUri })
            {
                var requestUri = new Uri(_loginModel.OpenIdConfiguration.GatewayUri, $"{WorkflowApiEndpoint}/{SelectedWorkflowId}");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerScheme, _loginModel.AccessToken);

                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var response = await httpClient.PutAsync(requestUri, content, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    throw new ApiException(
                        $"Result did not have a successful status code ({response.StatusCode}).",
                        response.StatusCode);
                }
            }
        }

        #endregion Web API Methods
    }
}
