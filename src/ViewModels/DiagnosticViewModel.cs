/*
 * Runs a full diagnostic scan through IDiagnosticService and shows the results with a count for
 * each status and a summary message. RunDiagnosticCommand starts RunDiagnosticAsync. That method
 * resets the results and counters, then adds each result while tallying Success, Warning and Error
 * statuses. Finally it picks the summary message from the counts. The command's can-execute
 * predicate reads IsScanning, which is true while a scan runs.
 */
using Evnovik.Tool.Models;
using Evnovik.Tool.Services;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Evnovik.Tool.ViewModels;

public class DiagnosticViewModel : BaseViewModel
{
    private readonly IDiagnosticService _diagnosticService;
    private bool _isScanning;
    private string _statusMessage;
    private bool _hasResults;
    private int _successCount;
    private int _warningCount;
    private int _errorCount;

    public bool IsScanning
    {
        get => _isScanning;
        set => SetProperty(ref _isScanning, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public bool HasResults
    {
        get => _hasResults;
        set => SetProperty(ref _hasResults, value);
    }

    public int SuccessCount
    {
        get => _successCount;
        set => SetProperty(ref _successCount, value);
    }

    public int WarningCount
    {
        get => _warningCount;
        set => SetProperty(ref _warningCount, value);
    }

    public int ErrorCount
    {
        get => _errorCount;
        set => SetProperty(ref _errorCount, value);
    }

    public ObservableCollection<DiagnosticResult> Results { get; set; }

    public ICommand RunDiagnosticCommand { get; set; }

    public DiagnosticViewModel(IDiagnosticService diagnosticService)
    {
        _diagnosticService = diagnosticService;
        Results = new ObservableCollection<DiagnosticResult>();
        // The predicate is evaluated whenever the command is queried; the async void lambda means
        // Execute returns before the scan finishes.
        RunDiagnosticCommand = new RelayCommand(
            async () => await RunDiagnosticAsync(),
            () => !IsScanning);

        StatusMessage = "Нажмите 'Сканировать' для начала диагностики";
    }

    private async Task RunDiagnosticAsync()
    {
        try
        {
            IsScanning = true;
            StatusMessage = "Выполняется диагностика...";
            // Everything is reset before the await, so the view shows an empty state while the
            // scan runs.
            Results.Clear();
            HasResults = false;
            SuccessCount = 0;
            WarningCount = 0;
            ErrorCount = 0;

            var results = await _diagnosticService.RunFullDiagnosticAsync();

            foreach (var result in results)
            {
                Results.Add(result);
                
                // A status outside these three is still added to Results but is not counted.
                switch (result.Status)
                {
                    case DiagnosticStatus.Success:
                        SuccessCount++;
                        break;
                    case DiagnosticStatus.Warning:
                        WarningCount++;
                        break;
                    case DiagnosticStatus.Error:
                        ErrorCount++;
                        break;
                }
            }

            HasResults = Results.Count > 0;

            // Errors take precedence in the summary: 2 errors and 5 warnings report only the 2
            // errors.
            if (ErrorCount > 0)
            {
                StatusMessage = $"Диагностика завершена. Найдено {ErrorCount} ошибок.";
            }
            else if (WarningCount > 0)
            {
                StatusMessage = $"Диагностика завершена. Найдено {WarningCount} предупреждений.";
            }
            else
            {
                StatusMessage = "Диагностика завершена. Проблем не обнаружено.";
            }
        }
        catch (Exception ex)
        {
            // Results already added before the exception stay in place. One extra error entry is
            // appended, and ErrorCount is incremented on top of any errors already counted.
            StatusMessage = $"Ошибка: {ex.Message}";
            Results.Add(DiagnosticResult.CreateError("Система", "Критическая ошибка")
                .AddDetail(ex.Message, isBold: false)
                .AddDetail($"Запустите программу от имени администратора", isBold: true));
            HasResults = true;
            ErrorCount++;
        }
        finally
        {
            // Runs on success and on failure, so the scanning flag is cleared either way.
            IsScanning = false;
        }
    }
}
