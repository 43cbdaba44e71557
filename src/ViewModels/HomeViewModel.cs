/*
 * Gathers the home screen's five section view models. Each is handed in through the constructor
 * and exposed read-only, so the view can bind one panel to each; the class holds no logic of its
 * own.
 */
namespace Evnovik.Tool.ViewModels
{
	internal class HomeViewModel : BaseViewModel
	{
		public HomeViewModel(DatabaseOperationViewModel databaseOperation, BackupViewModel backup, RestoreViewModel restore,
			GreenTelvidorIntegrationViewModel greenTelvidorIntegration, DiagnosticViewModel diagnostic)
		{
			DatabaseOperation = databaseOperation;
			Backup = backup;
			Restore = restore;
			GreenTelvidorIntegration = greenTelvidorIntegration;
			Diagnostic = diagnostic;
		}

		public DatabaseOperationViewModel DatabaseOperation { get; }
		public BackupViewModel Backup { get; }
		public RestoreViewModel Restore { get; }
		public GreenTelvidorIntegrationViewModel GreenTelvidorIntegration { get; }
		public DiagnosticViewModel Diagnostic { get; }
	}
}
