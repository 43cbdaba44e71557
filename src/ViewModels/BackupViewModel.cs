/*
 * Drives the backup screen. It makes sure the backup folder exists and has DataBaseService write
 * each dump to a new, uniquely named file there, using the connection string and pg path from the
 * base class. It also lets the user open that folder or copy the server code to the clipboard.
 */
using System;
using System.Windows;

using Evnovik.Tool.Services;

using CommunityToolkit.Mvvm.Input;

using Evnovik.Tool.Helpers;

using System.IO;
using System.Diagnostics;

namespace Evnovik.Tool.ViewModels;

public class BackupViewModel : BaseDBViewModel
{
    /// <summary>
    /// Resolves to a Evnovik_Backups folder inside the current user's Personal (Documents) folder.
    /// </summary>
    public static string BackupDirectory => Path.Combine(

                                                        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                        "Evnovik_Backups");

    private string? _backupFilePath;
    public string? BackupFilePath
    {
        get => _backupFilePath;
        set => SetProperty(ref _backupFilePath, value);
    }

    private string? _lastBackupFileName;
    public string? LastBackupFileName
    {
        get => _lastBackupFileName;
        set => SetProperty(ref _lastBackupFileName, value);
    }

    private string? _serverCode;
    public string? ServerCode
    {
        get => _serverCode;
        // Uses the callback overload so CopyCodeCommand re-checks its enabled state whenever the
        // code changes.
        set => SetProperty(_serverCode, value, s =>
        {
            _serverCode = s;
            CopyCodeCommand.NotifyCanExecuteChanged();
        });
    }

    public RelayCommand CopyCodeCommand { get; set; }
    public RelayCommand BackupCommand { get; set; }
    public RelayCommand OpenBackupFolderCommand { get; set; }

    private readonly DataBaseService _databaseService = new();


    public BackupViewModel(IPgService pgPathService) : base(pgPathService)
    {
        CopyCodeCommand = new(CopyCode, CanCopyCode);
        BackupCommand = new(Backup);

        // Created up front so Backup can write into it without checking.
        if (!Directory.Exists(BackupDirectory))
        {
            Directory.CreateDirectory(BackupDirectory);
        }
        OpenBackupFolderCommand = new(OpenBackupFolder);

        // Assigned through the property, not the field, so the copy command is notified of the
        // loaded code.
        ServerCode = Helper.GetServerCode();
    }
    private void OpenBackupFolder()
    {
        if (Directory.Exists(BackupDirectory))
        {
            Process.Start(new ProcessStartInfo()
            {
                FileName = BackupDirectory,
                UseShellExecute = true
            });
        }
        else
        {
            MessageBox.Show("Папка не найдена: " + BackupDirectory);
        }
    }
    public void Backup()
    {
        // Skips the backup when the base class reports that its settings are not ready.
        if (!IsPropertyInitialized())
        {
            return;
        }

        // A GUID name keeps every backup distinct, so earlier dumps are never overwritten; the
        // name is recorded before the dump starts.
        var fileName = $"{Guid.NewGuid()}" + ".sql";
        LastBackupFileName = fileName;
        _databaseService.BackupDataBase(ConnectionString, PgPath, Path.Combine(BackupDirectory, fileName));
    }
    public void CopyCode() => Clipboard.SetText(ServerCode);
    private bool CanCopyCode() => !string.IsNullOrWhiteSpace(ServerCode);
}
