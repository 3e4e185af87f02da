#nullable disable
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;

// ApiService.BaseUrl is static: SettingsBasicTests (collection "DSDB") and the mailed-code tests (collection
// "AccountApi") point it at different account API stand-ins, so no two collections run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraveTor.Tests;

/// <summary>
/// Base of the tests that call the client's query classes, as its view models call them, over SOLDERAQueryClient
/// against the DSDB proxy stand-in (stubs/DsdbProxy) on 127.0.0.1:15001, in front of a database made from
/// BraveTor/src/schema.sql (.ci/run starts both). Each test adds the rows it reads under a site of its own;
/// the classes share the collection "DSDB", so that no two add sites at once and take each other's newest id.
/// </summary>
public abstract class QueryTestBase : IAsyncLifetime
{
    private static readonly Lazy<Task<bool>> Connection = new Lazy<Task<bool>>(() =>
        SOLDERAQueryClient.Instance.setQueryClient("127.0.0.1", "15001") ? SOLDERAQueryClient.Instance.TryConnectAsync() : Task.FromResult(false));

    private protected readonly SelectQuery_Postgre select = new SelectQuery_Postgre();
    private protected readonly SelectLogQuery_Postgre selectLog = new SelectLogQuery_Postgre();
    private protected readonly InsertQuery_Postgre insert = new InsertQuery_Postgre();
    private protected readonly UpdateQuery_Postgre update = new UpdateQuery_Postgre();
    private protected readonly DeleteQuery_Postgre delete = new DeleteQuery_Postgre();

    protected static readonly DateTime From = DateTime.Today.AddDays(-1);
    protected static readonly DateTime To = DateTime.Today.AddDays(1);

    public async Task InitializeAsync() => Assert.True(await Connection.Value, "no DSDB proxy stand-in on 127.0.0.1:15001");

    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>Runs SQL over the proxy link, as the backend writes rows the client only reads.</summary>
    private protected static Task<int> Sql(string sql) => SOLDERAQueryClient.Instance.TryExecuteQuery(sql);

    protected static uint NewMac() => (uint)Random.Shared.Next(100_000_000, 1_000_000_000);

    protected static string TestData(string name, [CallerFilePath] string here = "") => Path.Combine(Path.GetDirectoryName(here), name);

    /// <summary>The view models that pass themselves to a query need a window to be constructed; only their fields are read.</summary>
    protected static T Uninitialized<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));

    /// <summary>Adds a site, a building and a floor as the settings windows do: insert, then take the newest id.</summary>
    protected async Task<(SiteDataObject, BuildingDataObject, FloorDataObject)> AddPlaceAsync(string siteName)
    {
        Assert.Equal(1, await insert.AddDataAsyncRet(new SiteDataObject(0) { name = siteName, str_uri = "", file_name = "" }));
        SiteDataObject site = new SiteDataObject(await select.GetRecentAdded_SiteID()) { name = siteName };
        Assert.Equal(1, await insert.AddDataAsyncRet(new BuildingDataObject(0, site.id) { name = "A동", str_uri = "", file_name = "" }));
        BuildingDataObject building = new BuildingDataObject(await select.GetRecentAdded_BuildingID(), site.id) { name = "A동" };
        Assert.Equal(1, await insert.AddDataAsyncRet(new FloorDataObject(site.id, building.id, 0) { no = "3", name = "3F", str_uri = "http://127.0.0.1/map/", file_name = "3f.png" }));
        FloorDataObject floor = new FloorDataObject(site.id, building.id, await select.GetRecentAdded_FloorID()) { no = "3", name = "3F" };
        return (site, building, floor);
    }

    protected async Task AddSensorAsync(uint mac, string type, string name, SiteDataObject site, FloorDataObject floor)
    {
        SOLDERASensorDataObject sensor = new SOLDERASensorDataObject(mac, type, "") { name = name, site_id = site.id, floor_id = floor.id, x_pos = 100, y_pos = 100 };
        Assert.Equal(1, await insert.InsertFireSensorDataAsync(sensor));
    }
}
