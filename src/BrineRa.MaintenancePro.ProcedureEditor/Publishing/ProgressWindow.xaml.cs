using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace BrineRa.MaintenancePro.ProcedureEditor.Publishing
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        #region Properties

        public Func<object> MyTask { get; set; }
        public Type ResultType { get; set; }
        public object Result { get; set; }

        #endregion

        public ProgressWindow()
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContext = this;
        }

        private static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(ProgressWindow));

        public string Description
        {
            get { return GetValue(DescriptionProperty) as string; }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Runs work on a BackgroundWorker thread behind a modal progress window and returns only
        /// once the window has closed. If work throws, RunWorkerCompleted still fires, so the
        /// window closes either way, and the error is then thrown again to the caller.
        /// </summary>
        public static void DoProgress(Action<IProgress<string>> work)
        {
            var pWindow = new ProgressWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            Exception error = null;

            // The worker starts on Loaded, so the window is already showing before the worker can
            // call Close.
            pWindow.Loaded += (_, args) =>
            {
                var backgroundWorker = new BackgroundWorker();
                // Progress<T> captures the UI context it is created on, so Description is set on
                // the UI thread.
                var progress = new Progress<string>(data =>
                {
                    pWindow.Description = data;
                });

                backgroundWorker.DoWork += (s, workerArgs) => work(progress);
                backgroundWorker.RunWorkerCompleted += (s, workerArgs) =>
                {
                    error = workerArgs.Error;
                    pWindow.Close();
                };
                backgroundWorker.RunWorkerAsync();
            };

            pWindow.ShowDialog();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
