/*
 * Drives the restore screen: the user picks a backup file (BackupViewModel writes them into
 * BackupDirectory), confirms, and the database is dropped, created anew and filled from that file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using Evnovik.Tool.Router;
using Evnovik.Tool.Services;

using Microsoft.Win32;

namespace Evnovik.Tool.ViewModels;

public class RestoreViewModel : BaseDBViewModel
{
    private readonly ViewModelRouter _viewModelRouter;
    private readonly DataBaseService _databaseService = new();

    /// <summary>
    /// Stays null until a file is picked; Restore does nothing while it is null or empty.
    /// </summary>
    private string? _backupFilePath;
    public string? BackupFilePath
    {
        get => _backupFilePath;
        set => SetProperty(ref _backupFilePath, value);
    }

    public RelayCommand SelectBackupFileCommand { get; set; }
    public RelayCommand RestoreCommand { get; set; }

    public RestoreViewModel(IPgService pgService, ViewModelRouter viewModelRouter) : base(pgService)
    {
        _viewModelRouter = viewModelRouter;
        SelectBackupFileCommand = new(SelectBackupFile);
        RestoreCommand = new(async () => await Restore());
    }

    private void SelectBackupFile()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "SQL (*.sql)|*.sql",
            InitialDirectory = BackupViewModel.BackupDirectory
        };
        // ShowDialog returns bool?, so a cancelled or closed dialog, giving false or null, keeps
        // the previous path.
        if (dialog.ShowDialog() == true)
        {
            BackupFilePath = dialog.FileName;
        }
    }

    public async Task Restore()
    {
        // With the settings not initialized or no file chosen, there is nothing to restore, so it
        // returns without a message.
        if (!IsPropertyInitialized() || string.IsNullOrEmpty(BackupFilePath))
        {
            return;
        }

        var result = await _viewModelRouter.AsyncNavigation("ConfirmationView",
            $"Вы действительно хотите восстановить базу из {Path.GetFileName(BackupFilePath)}?");
        // Anything but a boxed true, null included, counts as a refusal.
        if (result is not true)
        {
            return;
        }

        try
        {
            // The database is emptied first because a plain SQL dump creates its own tables, and
            // these would clash with existing ones.
            await _pgService.DropAndCreateDatabase(ConnectionString);
            // RestoreDataBase blocks until psql exits, so it runs on a worker thread to keep the
            // window responsive.
            var restored = await Task.Run(() => _databaseService.RestoreDataBase(ConnectionString, PgPath, BackupFilePath));
            if (restored)
            {
                MessageBox.Show("Успешно база восстановлена.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Не удалось восстановить базу.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        catch (Exception ex)
        {
            // Any exception from the drop or the restore is shown in full.
            MessageBox.Show(ex.ToString(), "Error");
        }
    }
}
