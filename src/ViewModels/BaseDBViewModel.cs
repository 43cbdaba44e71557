/*
 * Locates a server folder, then derives a database connection string and a database path from it,
 * and exposes all of them as bindable properties for derived view models. Initialize finds the
 * folder by searching IIS, and SelectEvnovikServerPath finds it through a folder dialog. Both
 * first call Clear, then set EvnovikServerPath, then run HandleConnectionStringsAndPgPath. That
 * method reads the connection string from the folder and asks _pgService for the path. Lookup
 * failures are reported through ErrorMessage instead of being thrown, so derived classes check the
 * properties before using them.
 */
using Evnovik.Tool.Helpers;
using Evnovik.Tool.Services;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Evnovik.Tool.ViewModels
{
    public class BaseDBViewModel : BaseViewModel
    {

        /// <summary>
        /// Shared with derived classes, which run their own database calls through it using the
        /// ConnectionString found here.
        /// </summary>
        protected readonly IPgService _pgService;
        private string _pgPath;
        private string _evnovikServerPath;
        private string _errorMessage;
        private string _connectionString;

        public string PgPath
        {
            get => _pgPath;
            set => SetProperty(ref _pgPath, value);
        }

        public string EvnovikServerPath
        {
            get => _evnovikServerPath;
            set => SetProperty(ref _evnovikServerPath, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }
        public string ConnectionString
        {
            get => _connectionString;
            set => SetProperty(ref _connectionString, value);
        }
        public RelayCommand SelectEvnovikServerPathCommand { get; set; }
        public ICommand InitializeCommand { get; set; }
        public BaseDBViewModel(IPgService pgService)
        {
            _pgService = pgService;
            // The lambdas are async void, so Execute returns at the first await and does not wait
            // for the lookup to finish.
            SelectEvnovikServerPathCommand = new RelayCommand(async () => await SelectEvnovikServerPath());
            InitializeCommand = new RelayCommand(async () => await Initialize());
        }

        public async Task SelectEvnovikServerPath()
        {
            // Clearing first means a cancelled dialog leaves all four properties null, not the
            // previous selection.
            Clear();
            using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();
                // Only an OK result with a non-blank path goes on to the lookup; any other result
                // ends with the cleared state.
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    EvnovikServerPath = fbd.SelectedPath;
                    await HandleConnectionStringsAndPgPath();
                }
            }
        }

        public async Task Initialize()
        {
            Clear();
            try
            {

                // Without IIS there is no site to search, so the method stops with a message and
                // leaves the other properties null.
                if (!Helper.CheckIISInstalled())
                {
                    ErrorMessage = "IIS не установлен на данной машине";
                    return;
                }

                // Two candidate site names are passed; a null or empty result is treated as not
                // found below.
                EvnovikServerPath = Helper.CheckIISSites(["evnovik", "telvidor"]);

                if (string.IsNullOrEmpty(EvnovikServerPath))
                {
                    ErrorMessage = "Не удалось найти evnovik сайт в IIS";
                    return;
                }
                await HandleConnectionStringsAndPgPath();

            }
            catch (Exception ex)
            {
                // ex.ToString() includes the exception type and stack trace, so the full detail
                // reaches the bound error text.
                ErrorMessage = ex.ToString();
            }

        }
        private async Task HandleConnectionStringsAndPgPath()
        {
            try
            {
                // A failure here is recorded but not rethrown. ConnectionString then keeps the
                // null set by Clear, so the blank check below ends the method.
                ConnectionString = Helper.GetConnectionString(EvnovikServerPath);

            }
            catch (Exception ex)
            {
                ErrorMessage = ex.ToString();
            }
            if (string.IsNullOrWhiteSpace(ConnectionString))
                return;
            // Only reached with a non-blank connection string; a blank result sets a not-found
            // message while PgPath keeps that blank value.
            PgPath = await _pgService.GetPostgesqlPath(ConnectionString);
            if (string.IsNullOrWhiteSpace(PgPath))
                ErrorMessage = "Не удалось найти путь к базе";
        }


        /// <summary>
        /// True only when all three values are present; it is virtual so derived classes can add
        /// their own requirements.
        /// </summary>
        protected virtual bool IsPropertyInitialized() => !string.IsNullOrEmpty(PgPath) && !string.IsNullOrEmpty(EvnovikServerPath) && !string.IsNullOrWhiteSpace(ConnectionString);

        /// <summary>
        /// Resets the shared lookup state before each search. It is virtual so derived classes can
        /// reset their own fields too, and an override should call this base method to keep these
        /// four reset.
        /// </summary>
        protected virtual void Clear()
        {
            EvnovikServerPath = null;
            ErrorMessage = null;
            PgPath = null;
            ConnectionString = null;
        }

    }
}
