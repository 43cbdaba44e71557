/*
 * Runs three destructive resets: orders up to a date, warehouse data, and a full wipe. Each reset
 * is confirmed in a modal dialog and then reported to a web service through IWebEvnovikService.
 * Only after a successful response is it applied to the local database through the inherited
 * _pgService and ConnectionString. CanTruncate, checked at the start of each reset, requires a
 * connection string, a server code and no run in progress. Each step appends a LogEntry to Logs,
 * and any exception stops the remaining steps, logs the error and clears IsBusy.
 */
using Evnovik.Tool.ApiServices;
using Evnovik.Tool.Helpers;
using Evnovik.Tool.Models;
using Evnovik.Tool.Router;
using Evnovik.Tool.Services;
using Evnovik.Tool.Stores;
using CommunityToolkit.Mvvm.Input;
using Refit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Evnovik.Tool.ViewModels;

internal class DatabaseOperationViewModel : BaseDBViewModel
{
    private readonly AccountStore _accountStore;
    private readonly ViewModelRouter _viewModelRouter;
    /// <summary>
    /// Told about each reset before the local database is touched, so a failed remote call leaves
    /// local data unchanged.
    /// </summary>
    private readonly IWebEvnovikService _webEvnovikService;
    private string _backupFilePath;
    private string _lastBackupFileName;
    /// <summary>
    /// Set before the confirmation dialog opens, and cleared on cancel, on a failed web response
    /// and in each finally block.
    /// </summary>
    private bool _isBusy;
    private string _serverCode;
    /// <summary>
    /// Inclusive cutoff day for TruncateOrders; the constructor starts it at today.
    /// </summary>
    private DateTime _toDate;

    public string BackupFilePath
    {
        get => _backupFilePath;
        set => SetProperty(ref _backupFilePath, value);
    }

    public string LastBackupFileName
    {
        get => _lastBackupFileName;
        set => SetProperty(ref _lastBackupFileName, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            // This SetProperty overload compares the values, and only on a change runs the
            // callback that stores the field and raises CanExecuteChanged on the commands.
            SetProperty(_isBusy, value, (busy) =>
            {
                _isBusy = busy;
                TruncateOrdersCommand.NotifyCanExecuteChanged();
                TruncateWarehouseCommand.NotifyCanExecuteChanged();
                DropDatabseCommand.NotifyCanExecuteChanged();
                SelectEvnovikServerPathCommand.NotifyCanExecuteChanged();
            });

        }
    }
    public string ServerCode
    {
        get => _serverCode;
        set
        {
            // Same change-only notification as IsBusy, but SelectEvnovikServerPathCommand is not
            // notified here.
            SetProperty(_serverCode, value, (code) =>
            {
                _serverCode = code;
                TruncateOrdersCommand.NotifyCanExecuteChanged();
                TruncateWarehouseCommand.NotifyCanExecuteChanged();
                DropDatabseCommand.NotifyCanExecuteChanged();
            });

        }
    }

    public DateTime ToDate
    {
        get => _toDate;
        set => SetProperty(ref _toDate, value);
    }

    public ObservableCollection<LogEntry> Logs { get; set; }

    /// <summary>
    /// Typed as RelayCommand rather than ICommand so the IsBusy and ServerCode setters can call
    /// NotifyCanExecuteChanged on them.
    /// </summary>
    public RelayCommand TruncateOrdersCommand { get; set; }
    public RelayCommand TruncateWarehouseCommand { get; set; }
    public RelayCommand DropDatabseCommand { get; set; }
    /// <summary>
    /// Re-evaluated through Helper on every read, so each request DTO built below carries the value
    /// current at that moment.
    /// </summary>
    public bool IsGreenTelvidor
    {
        get
        {
            return Helper.IsGreenTelvidor();
        }
    }
    public DatabaseOperationViewModel(AccountStore accountStore, IPgService pgService, ViewModelRouter viewModelRouter, IWebEvnovikService webEvnovikService) : base(pgService)
    {
        _accountStore = accountStore;
        _viewModelRouter = viewModelRouter;
        _webEvnovikService = webEvnovikService;
        Logs = new ObservableCollection<LogEntry>();
        ToDate = DateTime.Today;
        TruncateOrdersCommand = new RelayCommand(async () => await TruncateOrders());
        TruncateWarehouseCommand = new RelayCommand(async () => await TruncateWarehouse());
        DropDatabseCommand = new RelayCommand(async () => await DropDatabse());
        // Must follow the command creation above, because the ServerCode setter calls
        // NotifyCanExecuteChanged on these commands and would throw if they were still null. If
        // Helper returns a blank code, CanTruncate stays false and all three resets return
        // immediately.
        ServerCode = Helper.GetServerCode();

    }



    public async Task TruncateOrders()
    {
        if (!CanTruncate()) return;
        IsBusy = true;

        // The router returns the dialog's result: true continues, false clears IsBusy and returns,
        // and a non-bool result skips the work.
        var result = await _viewModelRouter.AsyncNavigation("ConfirmationView", $"Вы действительно хотите очисть заказы до {ToDate:dd.MM.yyyy}?");
        if (result is bool boolResult)
        {
            if (!boolResult)
            {
                IsBusy = false;
                return;
            }

            try
            {
                // The remote side is told first; a failed response stops before any local delete.
                var apiResponse = await SendRequest(async () => await _webEvnovikService.TruncateOrders(new TruncateOrderDto(_accountStore.Account.Id, _accountStore.Account.Name, ToDate, IsGreenTelvidor)));
                if (!apiResponse.Success)
                {
                    Logs.Add(LogEntry.CreateError(apiResponse.Error ?? ""));
                    IsBusy = false;
                    return;
                }

                // ToDate.Date drops the time part, and the scripts compare Date("CreatedAt") <=
                // @toDate, so the whole cutoff day is included. A row created late on the cutoff
                // day is deleted, while one from just after midnight the next day is kept.
                Dictionary<string, object> p = new Dictionary<string, object> { { "toDate", ToDate.Date } };
                Logs.Add(LogEntry.CreateSuccess("Web evnovik success"));
                // The order-comments script runs only when OrderComments has an OrderId column, so
                // databases without that column skip it.
                if (await _pgService.ColumnExists(ConnectionString, "OrderComments", "OrderId"))
                {
                    await _pgService.ExecuteQuery(ConnectionString, TruncateScript.TruncateOrderComments, p);
                }


                await _pgService.ExecuteQuery(ConnectionString, "Delete from \"PrePayments\" where Date(\"CreatedAt\") <= @toDate", p);
                // Databases whose AccountTransactions has a WorkerShiftId column use the prepared
                // scripts; others use plain date filters. In both branches histories are deleted
                // before transactions.
                var hasWorkerShiftId = await _pgService.ColumnExists(ConnectionString, "AccountTransactions", "WorkerShiftId");
                if (hasWorkerShiftId)
                {
                    await _pgService.ExecuteQuery(ConnectionString, TruncateScript.TruncateAccountTransactionHistories, p);
                    await _pgService.ExecuteQuery(ConnectionString, TruncateScript.TruncateAccountTransactions, p);
                }
                else
                {
                    await _pgService.ExecuteQuery(ConnectionString, "Delete from \"AccountTransactionHistories\" where Date(\"CreatedAt\") <= @toDate", p);
                    await _pgService.ExecuteQuery(ConnectionString, "Delete from \"AccountTransactions\" where Date(\"CreatedAt\") <= @toDate", p);
                }

                Logs.Add(LogEntry.CreateSuccess("AccountTransactions"));
                await _pgService.ExecuteQuery(ConnectionString, TruncateScript.TruncatePreOrder, p);
                Logs.Add(LogEntry.CreateSuccess("PreOrders"));
                // Each query is awaited on its own with no transaction in this code, so a failure
                // part-way leaves the earlier deletions applied and the catch logs the error.
                await _pgService.ExecuteQuery(ConnectionString, TruncateScript.TruncateOrderOutcomes, p);
                await _pgService.ExecuteQuery(ConnectionString, TruncateScript.TruncateOrderItems, p);
                await _pgService.ExecuteQuery(ConnectionString, TruncateScript.TruncateOrders, p);
                Logs.Add(LogEntry.CreateSuccess("Orders"));

                await _pgService.ExecuteQuery(ConnectionString, TruncateScript.TruncateWorkerShifts, p);
                Logs.Add(LogEntry.CreateSuccess("WorkerShifts"));

                // Balance is zeroed for every account regardless of ToDate, and this call passes
                // no parameters.
                await _pgService.ExecuteQuery(ConnectionString, "update \"Accounts\" set \"Balance\" = 0;");
                Logs.Add(LogEntry.CreateSuccess("Accounts"));

                Logs.Add(LogEntry.CreateSuccess("Сброс заказов завершен!"));
            }
            catch (Exception ex)
            {
                Logs.Add(LogEntry.CreateError(ex.ToString()));
            }
            finally
            {
                IsBusy = false;
            }

        }
    }

    public async Task TruncateWarehouse()
    {
        if (!CanTruncate()) return;
        IsBusy = true;
        var result = await _viewModelRouter.AsyncNavigation("ConfirmationView", $"Вы действительно хотите очистить склады?");
        if (result is bool boolResult)
        {
            if (!boolResult)
            {
                IsBusy = false;
                return;
            }

            try
            {
                // No date is involved: the request carries only the account id, the account name
                // and the IsGreenTelvidor flag.
                var apiResponse = await SendRequest(async () => await _webEvnovikService.TruncateWarehouse(new TruncateWarehouseDto(_accountStore.Account.Id, _accountStore.Account.Name, IsGreenTelvidor)));
                if (!apiResponse.Success)
                {
                    Logs.Add(LogEntry.CreateError(apiResponse.Error ?? ""));
                    IsBusy = false;
                    return;
                }
                Logs.Add(LogEntry.CreateSuccess("Web evnovik success"));

                // Warehouse data is cleared through a dedicated service call first, then each
                // table below is truncated by name, and product self prices are zeroed last.
                await _pgService.TruncateWarehouse(ConnectionString);
                Logs.Add(LogEntry.CreateSuccess("Warehouses"));

                await _pgService.TruncateTable(ConnectionString, "Incomes");
                Logs.Add(LogEntry.CreateSuccess("Incomes"));


                await _pgService.TruncateTable(ConnectionString, "IngredientWriteoffs");
                Logs.Add(LogEntry.CreateSuccess("IngredientWriteoffs"));


                await _pgService.TruncateTable(ConnectionString, "InventoryWriteoffs");
                Logs.Add(LogEntry.CreateSuccess("InventoryWriteoffs"));



                await _pgService.TruncateTable(ConnectionString, "IngredientSelfPrices");
                Logs.Add(LogEntry.CreateSuccess("IngredientSelfPrices"));


                await _pgService.TruncateTable(ConnectionString, "Movements");
                Logs.Add(LogEntry.CreateSuccess("Movements"));
                await _pgService.TruncateTable(ConnectionString, "SemiProductCreationContainers");
                Logs.Add(LogEntry.CreateSuccess("SemiProductCreationContainers"));


                await _pgService.ExecuteQuery(ConnectionString, "update \"Products\" set \"SelfPrice\" =0;");
                Logs.Add(LogEntry.CreateSuccess("Products self price set to 0"));
                Logs.Add(LogEntry.CreateSuccess("Сброс склада завершен!"));
            }
            catch (Exception ex)
            {
                Logs.Add(LogEntry.CreateError(ex.ToString()));
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    public async Task DropDatabse()
    {
        if (!CanTruncate()) return;
        IsBusy = true;

        var result = await _viewModelRouter.AsyncNavigation("ConfirmationView", $"Вы действительно хотите полностью очистить базу?");
        if (result is bool boolResult)
        {
            if (!boolResult)
            {
                IsBusy = false;
                return;
            }

            try
            {
                // Same confirmation and remote-first flow, but the request is TruncateAll, and the
                // local steps clear warehouse, transaction, shift, order and reference tables with
                // no date filter.
                var apiResponse = await SendRequest(async () => await _webEvnovikService.TruncateAll(new TruncateAllDto(_accountStore.Account.Id, _accountStore.Account.Name, IsGreenTelvidor)));
                if (!apiResponse.Success)
                {
                    Logs.Add(LogEntry.CreateError(apiResponse.Error ?? ""));
                    IsBusy = false;
                    return;
                }
                Logs.Add(LogEntry.CreateSuccess("Web evnovik success"));

                await _pgService.TruncateWarehouse(ConnectionString);
                Logs.Add(LogEntry.CreateSuccess("Warehouses"));

                await _pgService.TruncateTable(ConnectionString, "Incomes");
                Logs.Add(LogEntry.CreateSuccess("Incomes"));


                await _pgService.TruncateTable(ConnectionString, "IngredientWriteoffs");
                Logs.Add(LogEntry.CreateSuccess("IngredientWriteoffs"));


                await _pgService.TruncateTable(ConnectionString, "InventoryWriteoffs");
                Logs.Add(LogEntry.CreateSuccess("InventoryWriteoffs"));



                await _pgService.TruncateTable(ConnectionString, "IngredientSelfPrices");
                Logs.Add(LogEntry.CreateSuccess("IngredientSelfPrices"));


                await _pgService.TruncateTable(ConnectionString, "Movements");
                Logs.Add(LogEntry.CreateSuccess("Movements"));
                await _pgService.TruncateTable(ConnectionString, "SemiProductCreationContainers");
                Logs.Add(LogEntry.CreateSuccess("SemiProductCreationContainers"));

                // AccountTransactionHistories is truncated before AccountTransactions, and
                // OrderItems before Orders, in the same order TruncateOrders uses.
                await _pgService.TruncateTable(ConnectionString, "AccountTransactionHistories");
                await _pgService.TruncateTable(ConnectionString, "AccountTransactions");
                Logs.Add(LogEntry.CreateSuccess("AccountTransactions"));


                await _pgService.TruncateTable(ConnectionString, "WorkerShifts");
                Logs.Add(LogEntry.CreateSuccess("WorkerShifts"));


                await _pgService.TruncateTable(ConnectionString, "PreOrders");
                Logs.Add(LogEntry.CreateSuccess("PreOrders"));


                await _pgService.TruncateTable(ConnectionString, "OrderItems");
                Logs.Add(LogEntry.CreateSuccess("OrderItems"));

                await _pgService.TruncateTable(ConnectionString, "Orders");
                Logs.Add(LogEntry.CreateSuccess("Orders"));

                // Account rows are kept and only their Balance is zeroed, after the order tables
                // and before the reference tables.
                await _pgService.ExecuteQuery(ConnectionString, "update \"Accounts\" set \"Balance\" = 0;");
                Logs.Add(LogEntry.CreateSuccess("Accounts"));



                await _pgService.TruncateTable(ConnectionString, "ProductCategories");
                Logs.Add(LogEntry.CreateSuccess("ProductCategories"));


                await _pgService.TruncateTable(ConnectionString, "Ingredients");
                Logs.Add(LogEntry.CreateSuccess("Ingredients"));

                await _pgService.TruncateTable(ConnectionString, "IngredientCategories");
                Logs.Add(LogEntry.CreateSuccess("IngredientCategories"));

                await _pgService.TruncateTable(ConnectionString, "UnitTypes");
                Logs.Add(LogEntry.CreateSuccess("UnitTypes"));

                await _pgService.TruncateTable(ConnectionString, "Halls");
                Logs.Add(LogEntry.CreateSuccess("Hall"));
            }
            catch (Exception ex)
            {
                Logs.Add(LogEntry.CreateError(ex.ToString()));
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Checking IsBusy here means a second invocation during a run exits at the first line of the
    /// reset.
    /// </summary>
    private bool CanTruncate()
    {
        return !string.IsNullOrWhiteSpace(ConnectionString) && !string.IsNullOrWhiteSpace(ServerCode) && !IsBusy;
    }

    /// <summary>
    /// Turns every outcome of a Refit call into a ResponseResult, so callers only check Success. A
    /// success status returns the body. A request error rethrows its inner exception, which lets
    /// the HttpRequestException handler below map it to a no-connection message. A response error
    /// returns its body parsed as ResponseResult. Any other exception becomes a failed result
    /// holding its text.
    /// </summary>
    private async Task<ResponseResult> SendRequest(Func<Task<ApiResponse<ResponseResult>>> action)
    {
        try
        {
            var response = await action.Invoke();
            if (response.IsSuccessStatusCode)
            {
                return response.Content;
            }

            if (response.HasRequestError(out var requestError))
            {
                throw requestError.InnerException ?? requestError;
            }

            // When there is no response error, or its body parses to null, the fallback failure
            // carries the status code; for a 500 response the enum formats as InternalServerError.
            var errorMessage = response.HasResponseError(out var responseError) ? await responseError.GetContentAsAsync<ResponseResult>() : null;
            return errorMessage ?? new ResponseResult(false, $"Код ошибки:{response.StatusCode}");
        }
        catch (HttpRequestException)
        {
            return new ResponseResult(false, "Отсутствует связь с внешним сервером");
        }
        catch (Exception ex)
        {
            return new ResponseResult(false, ex.ToString());
        }
    }

}
