/*
 * Tests the diagnostic screen and two checks of DiagnosticService. DiagnosticViewModel gets a fake
 * service, so its counts, status message and error handling are checked without scanning the
 * machine. The appsettings check reads a file written into a temp folder. The connection check
 * needs the database server that TestDatabase points at.
 */
using System.Text.RegularExpressions;
using Evnovik.Tool.Models;
using Evnovik.Tool.Services;
using Evnovik.Tool.ViewModels;

namespace Evnovik.Tool.Tests;

public class DiagnosticTests
{
    /// <summary>
    /// run() is called inside an async method, so an exception from it surfaces through the
    /// returned task, as from a real scan, rather than from the call itself.
    /// </summary>
    private sealed class FakeDiagnosticService(Func<List<DiagnosticResult>> run) : IDiagnosticService
    {
        public async Task<List<DiagnosticResult>> RunFullDiagnosticAsync()
        {
            await Task.CompletedTask;
            return run();
        }
    }

    /// <summary>
    /// The status message reflects the worst status present: errors before warnings, otherwise no
    /// problems. For example, {Success, Warning, Warning} gives "Найдено 2 предупреждений.".
    /// </summary>
    [Theory]
    [InlineData(new[] { DiagnosticStatus.Success, DiagnosticStatus.Warning, DiagnosticStatus.Error, DiagnosticStatus.Info }, 1, 1, 1, "Диагностика завершена. Найдено 1 ошибок.")]
    [InlineData(new[] { DiagnosticStatus.Success, DiagnosticStatus.Warning, DiagnosticStatus.Warning }, 1, 2, 0, "Диагностика завершена. Найдено 2 предупреждений.")]
    [InlineData(new[] { DiagnosticStatus.Success, DiagnosticStatus.Info }, 1, 0, 0, "Диагностика завершена. Проблем не обнаружено.")]
    public void RunDiagnostic_CountsResultsAndSaysTheWorst(DiagnosticStatus[] statuses, int successes, int warnings, int errors, string message)
    {
        var viewModel = new DiagnosticViewModel(new FakeDiagnosticService(
            () => statuses.Select(s => new DiagnosticResult { Category = "IIS", Title = s.ToString(), Status = s }).ToList()));

        // The asserts follow Execute at once, so they expect the scan to have finished by then.
        // The fake never yields, which lets that hold.
        viewModel.RunDiagnosticCommand.Execute(null);

        Assert.Equal(statuses.Length, viewModel.Results.Count);
        Assert.Equal((successes, warnings, errors), (viewModel.SuccessCount, viewModel.WarningCount, viewModel.ErrorCount));
        Assert.Equal(message, viewModel.StatusMessage);
        Assert.False(viewModel.IsScanning);
    }

    [Fact]
    public void RunDiagnostic_WhenTheScanThrows_ListsCriticalError()
    {
        // The exception comes from the delegate, so it reaches the view model through the faulted
        // task.
        var viewModel = new DiagnosticViewModel(new FakeDiagnosticService(() => throw new UnauthorizedAccessException("Доступ запрещен")));

        viewModel.RunDiagnosticCommand.Execute(null);

        var result = Assert.Single(viewModel.Results);
        Assert.Equal((DiagnosticStatus.Error, "Критическая ошибка"), (result.Status, result.Title));
        // The critical-error result carries two details: first a plain line, then a
        // recommendation.
        Assert.Equal(new[] { false, true }, result.Details.Select(d => d.IsRecommendation));
        Assert.Equal(1, viewModel.ErrorCount);
        // The status message quotes the exception's own message after "Ошибка: ".
        Assert.Equal("Ошибка: Доступ запрещен", viewModel.StatusMessage);
    }

    /// <summary>
    /// Each case gets one step further into the file: no file, no ConnectionStrings, no "con"
    /// entry, an empty entry, and finally a full connection string.
    /// </summary>
    [Theory]
    [InlineData(null, DiagnosticStatus.Error, "Файл не найден")]
    [InlineData("""{"Logging":{}}""", DiagnosticStatus.Error, "ConnectionStrings не найден")]
    [InlineData("""{"ConnectionStrings":{"other":"x"}}""", DiagnosticStatus.Error, "Свойство 'con' не найдено")]
    [InlineData("""{"ConnectionStrings":{"con":""}}""", DiagnosticStatus.Error, "Connection string пустой")]
    [InlineData("""{"ConnectionStrings":{"con":"Server=db.local;port=5433;Database=evnovik;User Id=admin;Pwd=s3cret"}}""", DiagnosticStatus.Success, "Конфигурация найдена")]
    public void CheckAppSettings_ReportsWhatTheFileHolds(string json, DiagnosticStatus status, string title)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // A null json means no file at all, so the folder is left empty.
            if (json != null)
            {
                File.WriteAllText(Path.Combine(folder, "appsettings.json"), json);
            }

            var result = new DiagnosticService().CheckAppSettings(folder);

            Assert.Equal((status, title), (result.Status, result.Title));
            if (status == DiagnosticStatus.Success)
            {
                // The first detail is skipped. The rest split the connection string into host,
                // port, database and user, and show the password only as asterisks.
                Assert.Equal(new[] { "Host: db.local", "Port: 5433", "Database: evnovik", "User: admin", "Password: ******" },
                    result.Details.Skip(1).Select(d => d.Message));
            }
        }
        finally
        {
            // The folder is removed with its contents even when an assert fails.
            Directory.Delete(folder, true);
        }
    }

    [Theory]
    [InlineData("postgres", false, "Подключение успешно")]
    [InlineData("postgres", true, "Неверный пароль")]
    [InlineData("no_such_database", false, "База данных не существует")]
    public async Task CheckDatabaseConnection_NamesTheFault(string database, bool wrongPassword, string title)
    {
        var cs = TestDatabase.ConnectionString(database);
        if (wrongPassword)
        {
            // Only the Pwd value is replaced, so host, user and database stay as TestDatabase
            // gives them.
            cs = Regex.Replace(cs, "Pwd=[^;]*", "Pwd=wrong");
        }

        var result = await new DiagnosticService().CheckDatabaseConnectionAsync(cs);

        Assert.Equal(title, result.Title);
        // Only the right password on the existing postgres database counts as Success.
        Assert.Equal(database == "postgres" && !wrongPassword ? DiagnosticStatus.Success : DiagnosticStatus.Error, result.Status);
    }
}
