/*
 * Adjusts a database's migration history through GreenTelvidorService, using the connection string
 * found by BaseDBViewModel. CheckMigration first reads LastMigrationId. StartDbOperations then
 * chooses which service updates to apply based on that id, and SetArticulIdAndNeedSync runs a
 * separate update. Both of these require a connection string and a non-null LastMigrationId. Their
 * validation failures, successes and errors are shown in message boxes rather than in
 * ErrorMessage.
 */
using Evnovik.Tool.Services;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace Evnovik.Tool.ViewModels;

public class GreenTelvidorIntegrationViewModel : BaseDBViewModel
{
    /// <summary>
    /// Created in the constructor instead of being injected, so it is separate from the IPgService
    /// passed to the base.
    /// </summary>
    private GreenTelvidorService _service;
    private string _lastMigrationId;

    public ICommand GetLastMigrationIdCommand { get; set; }
    public ICommand StartDbOperationCommand { get; set; }
    public ICommand SetArticulIdAndNeedSyncCommand { get; set; }
    public string LastMigrationId
    {
        get => _lastMigrationId;
        set => SetProperty(ref _lastMigrationId, value);
    }

    public GreenTelvidorIntegrationViewModel(IPgService pgService) : base(pgService)
    {
        GetLastMigrationIdCommand = new RelayCommand(async () => await CheckMigration());
        StartDbOperationCommand = new RelayCommand(async () => await StartDbOperations());
        SetArticulIdAndNeedSyncCommand = new RelayCommand(async () => await SetArticulIdAndNeedSync());
        _service = new GreenTelvidorService();
    }

    public async Task CheckMigration()
    {
        // Cleared first so that a failed read leaves it null, which blocks the two operations
        // below.
        LastMigrationId = null;
        if (string.IsNullOrEmpty(ConnectionString))
        {
            System.Windows.MessageBox.Show("Connection string is not set.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        try
        {
            var lastId = await _service.GetLastMigrationId(ConnectionString);
            // The assignment is marshalled to the UI thread through the application dispatcher
            // before the bound property changes.
            System.Windows.Application.Current.Dispatcher.Invoke(() => LastMigrationId = lastId);
        }
        catch (Exception ex)
        {

            System.Windows.Forms.MessageBox.Show(ex.ToString());
        }
    }
    public async Task StartDbOperations()
    {
        if (string.IsNullOrEmpty(ConnectionString))
        {
            System.Windows.MessageBox.Show("Connection string is not set.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        if (LastMigrationId == null)
        {
            System.Windows.MessageBox.Show("LastMigrationId null", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        try
        {
            // Only two recognized ids trigger changes. Both update the recorded migration id, and
            // the second also removes a migration and its column. Any other id shows a no-change
            // message and returns without the success box.
            if (LastMigrationId == "20231115103033_EPOS")
            {
                await _service.UpdateEPOSMigrationIdToVCR(ConnectionString);
            }
            else if (LastMigrationId == "20231219053432_Worker_CanSetDiscount")
            {
                await _service.UpdateEPOSMigrationIdToVCR(ConnectionString);
                await _service.DeleteWorkerCanSetDiscountMigrationAndColumn(ConnectionString);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("База не нуждается в изменениях");
                return;
            }
            System.Windows.MessageBox.Show("Успешно база изменилась.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);

        }
        catch (Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.ToString(), "Error");
        }

    }

    public async Task SetArticulIdAndNeedSync()
    {
        if (string.IsNullOrEmpty(ConnectionString))
        {
            System.Windows.MessageBox.Show("Connection string is not set.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        // The update below does not depend on the id's value, only on it being non-null.
        if (LastMigrationId == null)
        {
            System.Windows.MessageBox.Show("LastMigrationId null", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        try
        {
            await _service.SetArticulIdAndNeedSync(ConnectionString);
            System.Windows.MessageBox.Show("Успешно база изменилась.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);

        }
        catch (Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.ToString(), "Error");
        }

    }
}
