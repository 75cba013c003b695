/*
 * Holds one error or warning found while checking a procedure, tied either to the whole procedure
 * or to one step. ErrorMessage builds its text on demand: it looks up "Error_" plus the ErrorCode
 * name in the Messages resources of the object's assembly, then inserts MessageParameter. The Guid
 * constructor leaves Step null, so FriendlyName reports "Workflow". The step constructor copies
 * the step's ID into StepID.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Text;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary> 
    /// 计算过程中的错误信息 
    /// </summary> 
    public class CalculateError
    {
        /// <summary>
        /// Stays null until ErrorMessage is first read, then keeps one ResourceManager for this
        /// error object.
        /// </summary>
        private ResourceManager _errResourceManager;
        /// <summary>
        /// Gives the step's DisplayName when a step is attached. Otherwise it returns the fixed
        /// text "Workflow", which is what errors built with the procedure-id constructor get.
        /// </summary>
        public string FriendlyName
        {
            get { return Step != null ? Step.DisplayName : "Workflow"; }
        }
        /// <summary> 
        /// 错误出现的步骤 
        /// </summary> 
        public IProcedureStep Step { get; set; }
        /// <summary> 
        /// 错误的代码。 
        /// </summary> 
        public ErrorCode? ErrorCode { get; set; }
        /// <summary> 
        /// 错误出现步骤的Id 
        /// </summary> 
        public Guid StepID { get; set; }
        /// <summary> 
        /// 这个错误是否警告 
        /// </summary> 
        public bool IsWarning { get; set; }
        /// <summary> 
        /// 错误的类型 
        /// </summary> 
        public CalculateErrorType Errortype { get; set; }

        /// <summary>
        /// 错误描述中的参数
        /// </summary>
        public string MessageParameter { get; set; }

        /// <summary>
        /// A null ErrorCode turns into an empty string here, so the key becomes just "Error_". If
        /// no resource has the key, GetString returns null and string.Format throws
        /// ArgumentNullException. MessageParameter fills the {0} placeholder.
        /// </summary>
        public string ErrorMessage => string.Format(GetErrResourceManager().GetString("Error_" + ErrorCode), MessageParameter);

        private ResourceManager GetErrResourceManager()
        {
            // The base name must match the embedded Messages resource. The assembly comes from the
            // runtime type of this object.
            return _errResourceManager ?? (_errResourceManager = new ResourceManager("BrineRa.MaintenancePro.ProcedureEditor.Data.Properties.Messages", GetType().GetTypeInfo().Assembly));
        }
        /// <summary> 
        /// 计算过程中的错误类型 
        /// </summary> 
        public enum CalculateErrorType
        {
            /// <summary> 
            /// 流程图的总体错误 
            /// </summary> 
            Procedure,
            /// <summary> 
            /// 连接关系的错误 
            /// </summary> 
            Connections,
            /// <summary> 
            /// 步骤自身的错误 
            /// </summary> 
            Step,
            /// <summary> 
            /// 报告文档的错误 
            /// </summary> 
            Report,
            /// <summary>
            /// 设备功能差异
            /// </summary>
            Capability
        }
        /// <summary> 
        /// 初始化一个流程图的CalculateError 
        /// </summary> 
        public CalculateError(Guid procedureId, CalculateErrorType type, bool isWarning = false, ErrorCode? code = null)
        {
            Errortype = type;
            // For procedure-level errors, StepID holds the procedure's id rather than a step's id.
            StepID = procedureId;
            IsWarning = isWarning;
            ErrorCode = code;
        }

        /// <summary>
        /// 初始化一个步骤的CalculateError
        /// </summary>
        public CalculateError(IProcedureStep step, CalculateErrorType type, ErrorCode? code, bool isWarning = false)
        {
            Step = step;
            // Step must not be null here. The id is copied once, so a later change to step.ID is
            // not reflected in StepID.
            StepID = step.ID;
            Errortype = type;
            IsWarning = isWarning;
            ErrorCode = code;
        }
    }
}
