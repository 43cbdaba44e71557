/*
 * Runs a series of environment checks for a Windows server setup and returns one DiagnosticResult
 * per check, each with a status and readable detail lines. The checks cover a registry key, an IIS
 * site, a Windows service, the site's appsettings.json, the PostgreSQL service and port, and a
 * live database login. RunFullDiagnosticAsync calls them in a fixed order because they pass data
 * through two instance fields. CheckIIS records the site's physical folder, CheckAppSettings reads
 * the connection string from that folder, and the PostgreSQL and database checks then use that
 * string. The public checks turn exceptions into error results, so one failing check does not stop
 * the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text.Json;
using System.Threading.Tasks;
using Evnovik.Tool.Helpers;
using Evnovik.Tool.Models;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using Npgsql;

namespace Evnovik.Tool.Services
{
    /// <summary>
    /// Сервис диагностики состояния Evnovik/TelviDor
    /// </summary>
    public class DiagnosticService : IDiagnosticService
    {
        /// <summary>
        /// Category labels stamped on every result, so the caller can tell which check produced it.
        /// </summary>
        private const string IIS_CATEGORY = "IIS";
        private const string SERVICE_CATEGORY = "Windows Service";
        private const string POSTGRES_CATEGORY = "PostgreSQL";
        private const string APPSETTINGS_CATEGORY = "appsettings.json";
        private const string DATABASE_CATEGORY = "Database Connection";
        private const string REGISTRY_CATEGORY = "Registry";

        /// <summary>
        /// Set by CheckIIS to the expanded physical folder of the matched site, and read by
        /// RunFullDiagnosticAsync to decide whether CheckAppSettings runs. It stays null when no
        /// site matches.
        /// </summary>
        private string _detectedServerPath;
        /// <summary>
        /// Set by CheckAppSettings whenever ConnectionStrings.con exists, even when its value is
        /// empty. A null or empty value makes RunFullDiagnosticAsync skip the database check, and
        /// CheckPostgreSQLAsync then falls back to localhost and the default port.
        /// </summary>
        private string _detectedConnectionString;

        /// <summary>
        /// Запустить полную диагностику
        /// </summary>
        public async Task<List<DiagnosticResult>> RunFullDiagnosticAsync()
        {
            // Results are appended in check order: registry, IIS, service, optional appsettings,
            // PostgreSQL, optional database. That gives between four and six entries.
            var results = new List<DiagnosticResult>();

            // Проверяем реестр (fallback информация)
            results.Add(CheckRegistry());

            // Проверяем IIS
            results.Add(CheckIIS());

            // Проверяем службы
            results.Add(CheckWindowsService());

            // Проверяем appsettings (если нашли сайт в IIS)
            if (!string.IsNullOrEmpty(_detectedServerPath))
            {
                // Runs only when CheckIIS above found a site with a physical path. Calling
                // CheckAppSettings before CheckIIS would leave the field null and skip this check
                // silently.
                results.Add(CheckAppSettings(_detectedServerPath));
            }

            // Проверяем PostgreSQL (с connection string если есть)
            results.Add(await CheckPostgreSQLAsync(_detectedConnectionString));

            // Если нашли connection string - проверяем подключение к БД
            if (!string.IsNullOrEmpty(_detectedConnectionString))
            {
                // The connection string comes from CheckAppSettings. If appsettings was skipped or
                // had no usable value, this check is left out of the list rather than reported as
                // a warning.
                results.Add(await CheckDatabaseConnectionAsync(_detectedConnectionString));
            }

            return results;
        }

        /// <summary>
        /// Проверить реестр Windows для информации о версии
        /// </summary>
        public DiagnosticResult CheckRegistry()
        {
            // Looks up the key path chosen by Helper under HKEY_LOCAL_MACHINE. A missing key is an
            // error, and any exception becomes an error result carrying its message.
            try
            {
                bool isGreenTelvidor = Helper.IsGreenTelvidor();
                string keyPath = Helper.GetCorrectPath();

                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (regKey == null)
                    {
                        return DiagnosticResult.CreateError(REGISTRY_CATEGORY, "Реестр не найден")
                            .AddDetail($"Путь: HKLM\\{keyPath}", isBold: false)
                            .AddDetail("Программа EvnoVik/TelviDor не установлена или реестр поврежден", isBold: true);
                    }

                    // Читаем информацию
                    string serverKey = regKey.GetValue("Server_KEY")?.ToString();
                    string orgCode = regKey.GetValue("OrgCode")?.ToString();
                    
                    // The success title reflects the product variant reported by
                    // Helper.IsGreenTelvidor, not anything read from the key.
                    var result = DiagnosticResult.CreateSuccess(REGISTRY_CATEGORY, isGreenTelvidor ? "Green TelviDor" : "EvnoVik")
                        .AddDetail($"Путь: HKLM\\{keyPath}", isBold: false);
                    
                    // Missing Server_KEY or OrgCode values only add "не найден" detail lines; they
                    // do not change the success status.
                    if (!string.IsNullOrEmpty(serverKey))
                        result.AddDetail($"Server_KEY: {serverKey}", isBold: false);
                    else
                        result.AddDetail($"Server_KEY: не найден", isBold: false);
                        
                    if (!string.IsNullOrEmpty(orgCode))
                        result.AddDetail($"OrgCode: {orgCode}", isBold: false);
                    else
                        result.AddDetail($"OrgCode: не найден", isBold: false);

                    return result;
                }
            }
            catch (Exception ex)
            {
                return DiagnosticResult.CreateError(REGISTRY_CATEGORY, "Ошибка чтения реестра")
                    .AddDetail(ex.Message, isBold: false);
            }
        }

        /// <summary>
        /// Проверить IIS (Internet Information Services)
        /// </summary>
        public DiagnosticResult CheckIIS()
        {
            // IIS presence is judged from the registry first, and ServerManager is opened only
            // when a version string exists. Exceptions from either step land in the catch that
            // advises running as administrator.
            try
            {
                // Проверяем версию IIS через реестр как основной способ
                string version = null;
                // An absent InetStp key or an empty VersionString both count as IIS not being
                // installed.
                using (var versionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
                {
                    if (versionKey != null)
                    {
                        version = versionKey.GetValue("VersionString")?.ToString();
                    }
                }

                if (string.IsNullOrEmpty(version))
                {
                    return DiagnosticResult.CreateError(IIS_CATEGORY, "IIS не установлен")
                        .AddDetail("Internet Information Services не найден в системе", isBold: false)
                        .AddDetail("Установите IIS через 'Включение или отключение компонентов Windows'", isBold: true);
                }

                // The ServerManager is disposed when the block ends, after every site property has
                // been read.
                using (var serverManager = new ServerManager())
                {
                    // Sites are materialized once, so the count check, the name search and the
                    // five-site listing all see the same snapshot.
                    var sites = serverManager.Sites.ToList();
                    
                    if (sites.Count == 0)
                    {
                        // IIS being installed with no sites is a warning, not an error.
                        return DiagnosticResult.CreateWarning(IIS_CATEGORY, "IIS " + version)
                            .AddDetail("Сайты не найдены в IIS", isBold: false)
                            .AddDetail("Создайте сайт 'evnovik' или 'telvidor' в IIS Manager", isBold: true);
                    }
                    
                    // Пробуем найти сайт evnovik
                    var evnovikSite = sites.FirstOrDefault(s => 
                        s.Name.ToLower().Contains("evnovik") || 
                        s.Name.ToLower().Contains("telvidor"));
                    
                    // Matching is a case-insensitive substring test, so names like "Evnovik_Test"
                    // or "old-telvidor" also match. The first match in ServerManager's order wins.
                    if (evnovikSite == null)
                    {
                        var warningResult = DiagnosticResult.CreateWarning(IIS_CATEGORY, "IIS " + version)
                            .AddDetail("Сайт evnovik/telvidor не найден", isBold: false);
                        // Показываем первые 5 сайтов
                        foreach (var site in sites.Take(5))
                        {
                            // Up to five site names are listed so the user can spot a site with a
                            // different name.
                            warningResult.AddDetail($"Найден сайт: {site.Name}", isBold: false);
                        }
                        warningResult.AddDetail("Создайте сайт с именем 'evnovik' или 'telvidor'", isBold: true);
                        return warningResult;
                    }

                    // Only the first binding is reported, so a site with several bindings shows
                    // that binding's port and protocol alone.
                    var binding = evnovikSite.Bindings.FirstOrDefault();
                    // The path comes from the root application's root virtual directory. The
                    // null-conditional chain yields null if either one is missing.
                    var physicalPath = evnovikSite.Applications["/"]?.VirtualDirectories["/"]?.PhysicalPath;
                    // Environment variables are expanded so Directory.Exists and Path.Combine
                    // receive a real path. For example, %SystemDrive%\inetpub\wwwroot becomes
                    // C:\inetpub\wwwroot when SystemDrive is C:.
                    if (physicalPath != null) physicalPath = Environment.ExpandEnvironmentVariables(physicalPath);
                    var state = evnovikSite.State;

                    // Сохраняем для дальнейшей проверки appsettings.json
                    _detectedServerPath = physicalPath;

                    // The server path field is already set at this point, before the folder and
                    // state checks. So a stopped site or a missing folder still lets
                    // CheckAppSettings run, and that check then reports the missing file itself.
                    var result = DiagnosticResult.CreateSuccess(IIS_CATEGORY, $"Сайт: {evnovikSite.Name}");
                    result.AddDetail($"Версия IIS: {version}", isBold: false);
                    result.AddDetail($"Статус: {state}", isBold: false);
                    
                    if (binding != null)
                    {
                        // A binding without an endpoint reports port 0.
                        result.AddDetail($"Порт: {binding.EndPoint?.Port ?? 0}", isBold: false);
                        result.AddDetail($"Протокол: {binding.Protocol}", isBold: false);
                    }

                    if (!string.IsNullOrEmpty(physicalPath))
                    {
                        result.AddDetail($"Путь: {physicalPath}", isBold: false);
                        
                        // A success can be downgraded to Warning here and again below, so one
                        // result may list both a missing folder and a stopped site.
                        if (!System.IO.Directory.Exists(physicalPath))
                        {
                            result.Status = DiagnosticStatus.Warning;
                            result.AddDetail("Папка сайта не существует!", isBold: true);
                        }
                    }

                    // Any state other than Started, including Starting or Stopping, counts as a
                    // warning.
                    if (state != Microsoft.Web.Administration.ObjectState.Started)
                    {
                        result.Status = DiagnosticStatus.Warning;
                        result.AddDetail("Запустите сайт в IIS Manager", isBold: true);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                return DiagnosticResult.CreateError(IIS_CATEGORY, "Ошибка проверки IIS")
                    .AddDetail(ex.Message, isBold: false)
                    .AddDetail("Запустите программу от имени администратора", isBold: true);
            }
        }

        /// <summary>
        /// Проверить Windows службу evnovik/telvidor
        /// </summary>
        public DiagnosticResult CheckWindowsService()
        {
            // A missing service is only Info, because the detail text allows for IIS hosting
            // instead. When several services match, the first one returned by GetServices is
            // reported.
            try
            {
                // Ищем службу по имени или отображаемому имени
                var services = ServiceController.GetServices();
                // Service name and display name are both searched case-insensitively, so a service
                // that mentions the product only in its display name is still found.
                var evnovikService = services.FirstOrDefault(s => 
                    s.ServiceName.ToLower().Contains("evnovik") ||
                    s.ServiceName.ToLower().Contains("telvidor") ||
                    s.DisplayName.ToLower().Contains("evnovik") ||
                    s.DisplayName.ToLower().Contains("telvidor"));

                if (evnovikService == null)
                {
                    return DiagnosticResult.CreateInfo(SERVICE_CATEGORY, "Служба не найдена")
                        .AddDetail("Служба evnovik/telvidor не установлена", isBold: false)
                        .AddDetail("Это нормально если используется IIS", isBold: false);
                }

                var status = evnovikService.Status;
                var displayName = evnovikService.DisplayName;

                // Any status other than Running, such as Stopped or StartPending, yields a warning
                // that shows the raw status value.
                if (status == ServiceControllerStatus.Running)
                {
                    return DiagnosticResult.CreateSuccess(SERVICE_CATEGORY, displayName)
                        .AddDetail($"Статус: Запущена", isBold: false)
                        .AddDetail($"Имя службы: {evnovikService.ServiceName}", isBold: false);
                }

                return DiagnosticResult.CreateWarning(SERVICE_CATEGORY, displayName)
                    .AddDetail($"Статус: {status}", isBold: false)
                    .AddDetail($"Имя службы: {evnovikService.ServiceName}", isBold: false)
                    .AddDetail("Запустите службу через services.msc", isBold: true);
            }
            catch (Exception ex)
            {
                return DiagnosticResult.CreateError(SERVICE_CATEGORY, "Ошибка проверки служб")
                    .AddDetail(ex.Message, isBold: false);
            }
        }

        /// <summary>
        /// Проверить PostgreSQL
        /// </summary>
        public async Task<DiagnosticResult> CheckPostgreSQLAsync(string connectionString = null)
        {
            // Host and port default to localhost and Npgsql's default port. They are replaced by
            // the connection string's values when it parses. A string that fails to parse is
            // ignored, so the service and port checks still run.
            try
            {
                // Парсим порт из connection string
                int port = NpgsqlConnection.DefaultPort;
                string host = "localhost";
                
                if (!string.IsNullOrEmpty(connectionString))
                {
                    try
                    {
                        var builder = new NpgsqlConnectionStringBuilder(connectionString);
                        port = builder.Port;
                        host = builder.Host;
                    }
                    catch { }
                }
                
                // Проверяем службу PostgreSQL
                var services = ServiceController.GetServices();
                // The service is found by a case-insensitive "postgres" substring in either name.
                // When several instances are installed, only the first match is examined.
                var pgService = services.FirstOrDefault(s => 
                    s.ServiceName.ToLower().Contains("postgres") ||
                    s.DisplayName.ToLower().Contains("postgres"));
                
                // When no service is found, the null on the left is not equal to Running, so
                // serviceRunning is false.
                bool serviceRunning = pgService?.Status == ServiceControllerStatus.Running;
                
                // Проверяем доступность порта
                bool portOpen = await IsPortOpenAsync(host, port);

                // The port probe has already run at this point, so even a missing service costs up
                // to three seconds. The outcomes are checked in order: no service is an error, a
                // stopped service is an error, a running service with a closed port is a warning,
                // and otherwise the result is success. The first condition holds exactly when no
                // service was found.
                if (!serviceRunning && pgService == null)
                {
                    return DiagnosticResult.CreateError(POSTGRES_CATEGORY, "PostgreSQL не установлен")
                        .AddDetail("Служба PostgreSQL не найдена в системе", isBold: false)
                        .AddDetail("Установите PostgreSQL с официального сайта postgresql.org", isBold: true);
                }

                // Reached only when a service exists but is not running, so pgService is not null
                // here.
                if (!serviceRunning)
                {
                    return DiagnosticResult.CreateError(POSTGRES_CATEGORY, "PostgreSQL не запущен")
                        .AddDetail($"Служба: {pgService?.DisplayName}", isBold: false)
                        .AddDetail($"Статус: {pgService?.Status}", isBold: false)
                        .AddDetail("Запустите службу PostgreSQL через services.msc", isBold: true);
                }

                // The detail lines show the exact host and port that were probed; these come from
                // the connection string when it parsed.
                if (!portOpen)
                {
                    return DiagnosticResult.CreateWarning(POSTGRES_CATEGORY, "Порт недоступен")
                        .AddDetail($"Служба: {pgService?.DisplayName} (Запущена)", isBold: false)
                        .AddDetail($"Порт {port} не отвечает на {host}", isBold: false)
                        .AddDetail("Проверьте настройки postgresql.conf и pg_hba.conf", isBold: true)
                        .AddDetail($"Убедитесь что PostgreSQL слушает порт {port}", isBold: true);
                }

                // Пробуем получить версию через Npgsql
                string version = null;
                // The version lookup needs credentials, so it runs only with a connection string.
                // On any failure it returns null, which just leaves the version out of the title.
                if (!string.IsNullOrEmpty(connectionString))
                {
                    version = await GetPostgreSQLVersionAsync(connectionString);
                }

                return DiagnosticResult.CreateSuccess(POSTGRES_CATEGORY, version != null ? $"PostgreSQL {version}" : "PostgreSQL")
                    .AddDetail($"Служба: {pgService?.DisplayName}", isBold: false)
                    .AddDetail($"Статус: Запущена", isBold: false)
                    .AddDetail($"Хост: {host}", isBold: false)
                    .AddDetail($"Порт: {port} (доступен)", isBold: false);
            }
            catch (Exception ex)
            {
                return DiagnosticResult.CreateError(POSTGRES_CATEGORY, "Ошибка проверки PostgreSQL")
                    .AddDetail(ex.Message, isBold: false);
            }
        }

        /// <summary>
        /// Проверить appsettings.json
        /// </summary>
        public DiagnosticResult CheckAppSettings(string serverPath)
        {
            // Expects appsettings.json directly in the given folder, with a string at
            // ConnectionStrings.con. Each missing level yields its own error result that names
            // what to add.
            try
            {
                if (string.IsNullOrEmpty(serverPath))
                {
                    return DiagnosticResult.CreateWarning(APPSETTINGS_CATEGORY, "Путь к серверу не определен")
                        .AddDetail("Сначала найдите сайт в IIS", isBold: false);
                }

                // Путь к appsettings.json
                string appSettingsPath = Path.Combine(serverPath, "appsettings.json");

                if (!File.Exists(appSettingsPath))
                {
                    return DiagnosticResult.CreateError(APPSETTINGS_CATEGORY, "Файл не найден")
                        .AddDetail($"Путь: {appSettingsPath}", isBold: false)
                        .AddDetail("Создайте файл appsettings.json в папке сервера", isBold: true);
                }

                // Читаем и парсим connection string
                string json = File.ReadAllText(appSettingsPath);
                // JsonDocument is disposed once the values have been read. Malformed JSON throws
                // JsonException, which the dedicated catch below handles.
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    // Пробуем найти ConnectionStrings.con
                    if (doc.RootElement.TryGetProperty("ConnectionStrings", out JsonElement connStrings))
                    {
                        // Property lookups are case-sensitive, so "connectionStrings" or "Con" is
                        // reported as not found. If the root or ConnectionStrings is not a JSON
                        // object, TryGetProperty throws and the generic catch reports a file read
                        // error.
                        if (connStrings.TryGetProperty("con", out JsonElement connValue))
                        {
                            // GetString returns null for a JSON null. It throws for numbers or
                            // objects, which then surface through the generic catch.
                            string connectionString = connValue.GetString();
                            // The field is stored before the emptiness check, so an empty value
                            // still replaces the field. RunFullDiagnosticAsync then treats it as
                            // absent.
                            _detectedConnectionString = connectionString;

                            if (string.IsNullOrEmpty(connectionString))
                            {
                                return DiagnosticResult.CreateError(APPSETTINGS_CATEGORY, "Connection string пустой")
                                    .AddDetail($"Путь: {appSettingsPath}", isBold: false)
                                    .AddDetail("Укажите строку подключения в ConnectionStrings.con", isBold: true);
                            }

                            // Парсим connection string
                            try
                            {
                                // The builder rejects keywords it does not recognise. That throws
                                // and produces the warning below, which echoes the raw string.
                                var builder = new NpgsqlConnectionStringBuilder(connectionString);
                                
                                var result = DiagnosticResult.CreateSuccess(APPSETTINGS_CATEGORY, "Конфигурация найдена");
                                result.AddDetail($"Путь: {appSettingsPath}", isBold: false);
                                result.AddDetail($"Host: {builder.Host}", isBold: false);
                                result.AddDetail($"Port: {builder.Port}", isBold: false);
                                result.AddDetail($"Database: {builder.Database}", isBold: false);
                                result.AddDetail($"User: {builder.Username}", isBold: false);
                                // PadRight never shortens the string. An 8-character password
                                // shows 8 asterisks, while an empty or missing password still
                                // shows a single asterisk.
                                result.AddDetail($"Password: {"*".PadRight(builder.Password?.Length ?? 0, '*')}", isBold: false);
                                
                                return result;
                            }
                            catch
                            {
                                return DiagnosticResult.CreateWarning(APPSETTINGS_CATEGORY, "Connection string найден")
                                    .AddDetail($"Путь: {appSettingsPath}", isBold: false)
                                    .AddDetail("Не удалось распарсить строку подключения", isBold: false)
                                    .AddDetail($"Значение: {connectionString}", isBold: false);
                            }
                        }
                        else
                        {
                            return DiagnosticResult.CreateError(APPSETTINGS_CATEGORY, "Свойство 'con' не найдено")
                                .AddDetail($"Путь: {appSettingsPath}", isBold: false)
                                .AddDetail("Добавьте ConnectionStrings.con в appsettings.json", isBold: true);
                        }
                    }
                    else
                    {
                        return DiagnosticResult.CreateError(APPSETTINGS_CATEGORY, "ConnectionStrings не найден")
                            .AddDetail($"Путь: {appSettingsPath}", isBold: false)
                            .AddDetail("Добавьте секцию ConnectionStrings в appsettings.json", isBold: true);
                    }
                }
            }
            catch (JsonException ex)
            {
                // JsonException is caught ahead of Exception, so syntax errors get their own title
                // and advice.
                return DiagnosticResult.CreateError(APPSETTINGS_CATEGORY, "Ошибка парсинга JSON")
                    .AddDetail(ex.Message, isBold: false)
                    .AddDetail("Проверьте синтаксис appsettings.json", isBold: true);
            }
            catch (Exception ex)
            {
                return DiagnosticResult.CreateError(APPSETTINGS_CATEGORY, "Ошибка чтения файла")
                    .AddDetail(ex.Message, isBold: false);
            }
        }

        /// <summary>
        /// Проверить подключение к БД
        /// </summary>
        public async Task<DiagnosticResult> CheckDatabaseConnectionAsync(string connectionString)
        {
            // Opens a real connection, runs SELECT 1 and then a size query for the configured
            // database. A failure at any step is sorted by exception type into a specific error
            // result.
            if (string.IsNullOrEmpty(connectionString))
            {
                return DiagnosticResult.CreateWarning(DATABASE_CATEGORY, "Connection string не задан")
                    .AddDetail("Сначала проверьте appsettings.json", isBold: false);
            }

            NpgsqlConnectionStringBuilder builder;
            // Parsing has its own try so that builder is definitely assigned in every catch of the
            // second try, where its host, port and database are reported.
            try
            {
                builder = new NpgsqlConnectionStringBuilder(connectionString);
                // Npgsql's Timeout is the connection-open timeout in seconds, which matches the
                // five-second text in the timeout branch.
                builder.Timeout = 5;
            }
            catch (Exception ex)
            {
                return DiagnosticResult.CreateError(DATABASE_CATEGORY, "Неверный формат connection string")
                    .AddDetail(ex.Message, isBold: false)
                    .AddDetail("Проверьте формат строки подключения в appsettings.json", isBold: true);
            }

            try
            {
                using (var connection = new NpgsqlConnection(builder.ConnectionString))
                {
                    // Пробуем подключиться с таймаутом
                    await connection.OpenAsync();

                    // Проверяем что подключение работает
                    using (var command = connection.CreateCommand())
                    {
                        // SELECT 1 confirms that queries actually run, not only that the login
                        // succeeded.
                        command.CommandText = "SELECT 1";
                        await command.ExecuteScalarAsync();
                    }

                    // Проверяем размер БД
                    string dbSize = null;
                    using (var command = connection.CreateCommand())
                    {
                        // The database name is passed as a parameter and cast to the name type, so
                        // it is not spliced into the SQL text. pg_size_pretty turns the byte count
                        // into text such as "7537 kB".
                        command.CommandText = "SELECT pg_size_pretty(pg_database_size(@db::name))";
                        // A null database name is sent as an empty string. If the size query
                        // throws, the exception goes to the catches below even though the
                        // connection opened.
                        command.Parameters.AddWithValue("db", builder.Database ?? string.Empty);
                        var result = await command.ExecuteScalarAsync();
                        dbSize = result?.ToString();
                    }

                    var successResult = DiagnosticResult.CreateSuccess(DATABASE_CATEGORY, "Подключение успешно");
                    successResult.AddDetail($"База данных: {builder.Database}", isBold: false);
                    // The size line is left out when the query returns null.
                    if (!string.IsNullOrEmpty(dbSize))
                        successResult.AddDetail($"Размер БД: {dbSize}", isBold: false);
                    successResult.AddDetail($"SELECT 1 выполнен успешно", isBold: false);

                    return successResult;
                }
            }
            catch (PostgresException ex)
            {
                // PostgreSQL — конкретная ошибка
                var result = DiagnosticResult.CreateError(DATABASE_CATEGORY, GetErrorTitle(ex.SqlState));
                // PostgresException carries the server's SQLSTATE and derives from
                // NpgsqlException, so this catch must come before the NpgsqlException one. The
                // title and the advice are both chosen from that code.
                result.AddDetail($"Хост: {builder.Host}", isBold: false);
                result.AddDetail($"Порт: {builder.Port}", isBold: false);
                result.AddDetail($"База: {builder.Database}", isBold: false);
                result.AddDetail($"Пользователь: {builder.Username}", isBold: false);
                AddErrorRecommendations(result, ex.SqlState, builder);
                return result;
            }
            catch (NpgsqlException ex)
            {
                // Другие ошибки Npgsql
                var result = DiagnosticResult.CreateError(DATABASE_CATEGORY, "Ошибка подключения");
                // Client-side Npgsql failures land here. A SocketException as the inner exception
                // means the TCP connection itself failed, which gets address-specific advice.
                result.AddDetail($"Хост: {builder.Host}", isBold: false);
                result.AddDetail($"Порт: {builder.Port}", isBold: false);
                result.AddDetail($"База: {builder.Database}", isBold: false);
                result.AddDetail(ex.Message, isBold: false);
                
                // Проверяем внутреннюю ошибку
                if (ex.InnerException is SocketException)
                {
                    result.AddDetail($"PostgreSQL недоступен по адресу {builder.Host}:{builder.Port}", isBold: true);
                    result.AddDetail("Проверьте что порт указан верно в appsettings.json", isBold: true);
                }
                else
                {
                    result.AddDetail("Проверьте настройки подключения", isBold: true);
                }
                
                return result;
            }
            catch (SocketException ex)
            {
                // Сетевая ошибка
                var result = DiagnosticResult.CreateError(DATABASE_CATEGORY, "Сетевая ошибка");
                // Handles a SocketException that reaches this method without an Npgsql wrapper.
                result.AddDetail($"Хост: {builder.Host}", isBold: false);
                result.AddDetail($"Порт: {builder.Port}", isBold: false);
                result.AddDetail($"Ошибка: {ex.Message}", isBold: false);
                result.AddDetail($"PostgreSQL недоступен по адресу {builder.Host}:{builder.Port}", isBold: true);
                result.AddDetail("Проверьте что порт указан верно в appsettings.json", isBold: true);
                result.AddDetail("Убедитесь что PostgreSQL слушает этот порт", isBold: true);
                return result;
            }
            catch (System.TimeoutException)
            {
                // Таймаут подключения
                var result = DiagnosticResult.CreateError(DATABASE_CATEGORY, "Таймаут подключения");
                // Handles a TimeoutException thrown directly rather than wrapped in an Npgsql
                // exception.
                result.AddDetail($"Хост: {builder.Host}", isBold: false);
                result.AddDetail($"Порт: {builder.Port}", isBold: false);
                result.AddDetail($"Сервер не ответил за 5 секунд", isBold: true);
                result.AddDetail("Проверьте что PostgreSQL запущен и доступен", isBold: true);
                return result;
            }
            catch (Exception ex)
            {
                // Any other exception type is reported by its type name and message.
                var result = DiagnosticResult.CreateError(DATABASE_CATEGORY, "Неизвестная ошибка");
                result.AddDetail($"Хост: {builder.Host}", isBold: false);
                result.AddDetail($"Порт: {builder.Port}", isBold: false);
                result.AddDetail($"Тип: {ex.GetType().Name}", isBold: false);
                result.AddDetail(ex.Message, isBold: false);
                return result;
            }
        }
        
        /// <summary>
        /// Получить заголовок ошибки по SQL state
        /// </summary>
        private string GetErrorTitle(string sqlState)
        {
            // Maps PostgreSQL SQLSTATE codes to short Russian titles. Any unlisted code appears in
            // parentheses inside a generic title, and a null code appears as "unknown".
            return sqlState switch
            {
                "28P01" => "Неверный пароль",
                "28000" => "Ошибка авторизации",
                "3D000" => "База данных не существует",
                "08001" => "Не удалось подключиться",
                "08006" => "Ошибка соединения",
                "57P03" => "Сервер запускается",
                "53300" => "Слишком много подключений",
                "42501" => "Недостаточно прав",
                "08P01" => "Ошибка протокола",
                _ => $"Ошибка подключения ({sqlState ?? "unknown"})"
            };
        }
        
        /// <summary>
        /// Добавить рекомендации для конкретной ошибки
        /// </summary>
        private void AddErrorRecommendations(DiagnosticResult result, string sqlState, NpgsqlConnectionStringBuilder builder)
        {
            // Appends bold advice after the connection details, keyed by the same codes as
            // GetErrorTitle. 08001 and 08006 share one branch, and 08P01 has its own title but
            // gets the default advice.
            switch (sqlState)
            {
                case "28P01": // Неверный пароль
                    result.AddDetail("Пароль в appsettings.json не совпадает с паролем PostgreSQL", isBold: true);
                    result.AddDetail("Откройте pgAdmin и проверьте пароль пользователя", isBold: true);
                    result.AddDetail($"Или сбросьте пароль для пользователя '{builder.Username}'", isBold: true);
                    break;
                    
                case "28000": // Нет прав
                    result.AddDetail("Пользователь не имеет прав на подключение", isBold: true);
                    result.AddDetail("Проверьте настройки pg_hba.conf", isBold: true);
                    break;
                    
                case "3D000": // Базы нет
                    result.AddDetail($"База данных '{builder.Database}' не найдена на сервере", isBold: true);
                    result.AddDetail("Получается сервер ни разу не был запущен:", isBold: true);
                    break;
                    
                case "08001": // Не удалось подключиться
                case "08006":
                    // Shows the host and port taken from the parsed connection string, not the
                    // ones probed by CheckPostgreSQLAsync.
                    result.AddDetail($"Не удалось подключиться к {builder.Host}:{builder.Port}", isBold: true);
                    result.AddDetail("Проверьте что PostgreSQL запущен (services.msc)", isBold: true);
                    result.AddDetail("Проверьте порт в appsettings.json", isBold: true);
                    result.AddDetail("PostgreSQL по умолчанию использует порт 5432", isBold: true);
                    break;
                    
                case "57P03": // Сервер запускается
                    result.AddDetail("PostgreSQL ещё запускается, подождите", isBold: true);
                    result.AddDetail("Попробуйте снова через несколько секунд", isBold: true);
                    break;
                    
                case "53300": // Слишком много подключений
                    result.AddDetail("Превышен лимит подключений к PostgreSQL", isBold: true);
                    result.AddDetail("Перезапустите службу PostgreSQL", isBold: true);
                    break;
                    
                case "42501": // Нет прав на таблицы
                    result.AddDetail($"У пользователя '{builder.Username}' нет прав на базу", isBold: true);
                    result.AddDetail("Выдайте права через pgAdmin или psql", isBold: true);
                    break;
                    
                default:
                    result.AddDetail("Проверьте настройки подключения в appsettings.json", isBold: true);
                    break;
            }
        }

        /// <summary>
        /// Проверить доступность порта
        /// </summary>
        private async Task<bool> IsPortOpenAsync(string host, int port)
        {
            // Races the TCP connect against a 3000 ms delay. If the delay finishes first, the
            // result is false and the client is disposed when the block exits. A connect that
            // fails before the deadline completes the race as a faulted task, which WhenAny does
            // not rethrow, so Connected is false and so is the result.
            try
            {
                using (var client = new TcpClient())
                {
                    var connectTask = client.ConnectAsync(host, port);
                    var timeoutTask = Task.Delay(3000);
                    
                    var completedTask = await Task.WhenAny(connectTask, timeoutTask);
                    
                    if (completedTask == timeoutTask)
                        return false;
                        
                    return client.Connected;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Получить версию PostgreSQL
        /// </summary>
        private async Task<string> GetPostgreSQLVersionAsync(string connectionString)
        {
            // Reuses the credentials but switches the database to "postgres", so the version can
            // be read even when the application database does not exist. Any failure returns null,
            // since the version only decorates the title.
            try
            {
                // Подключаемся к postgres вместо конкретной БД
                var builder = new NpgsqlConnectionStringBuilder(connectionString);
                builder.Database = "postgres";
                // Limits opening the connection to five seconds, so a slow server does not hold up
                // the PostgreSQL check for long.
                builder.Timeout = 5;
                
                using (var connection = new NpgsqlConnection(builder.ConnectionString))
                {
                    await connection.OpenAsync();
                    
                    using (var command = connection.CreateCommand())
                    {
                        // The server returns its version as text, and it is passed back unchanged
                        // for use in the result title.
                        command.CommandText = "SHOW server_version";
                        var result = await command.ExecuteScalarAsync();
                        return result?.ToString();
                    }
                }
            }
            catch
            {
                // Версия не критична для диагностики
                return null;
            }
        }
    }
}
