/*
 * Checks that a SQL Server product source fails cleanly when its port answers nothing: the
 * connection check returns false with an error naming SQL Server, a reload fails, and
 * ProductSyncResult.Latest holds the same error.
 */
using System.Net;
using System.Net.Sockets;
using Mivanix.EslControl;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class DatabaseTests
    {
        /// <summary>A SQL Server product source whose port answers nothing: the connection is refused and no products load.</summary>
        [Fact]
        public async Task UnreachableSqlServerSourceIsRefused()
        {
            // Binding to port 0 makes the system pick a free port; stopping the listener leaves
            // that port with nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var factory = new AppFactory();
            var settings = new DatabaseSettings();
            settings.DataConnection.Sql = new Sql
            {
                SqlFormat = DBaseType.SQLServer, SqlConnectionFormat = DBaseType.SQLServer, Host = "127.0.0.1", Port = port,
                Database = "shop", UserName = "sa", Password = "wrong"
            };
            settings.Settings.Tables.Data = "PRODUCTS";
            settings.Settings.Data = new Data { RefreshMethod = DataRefreshMethod.Sql, PrimaryKey = new[] { "ID" } };
            settings.Save();
            await factory.FirstAdminAsync();

            Assert.False(ProductTableHelper.CheckDataConnection(out string error));
            Assert.Contains("SQL Server", error);
            Assert.False(ProductTableHelper.ReloadProducts());
            Assert.Equal(error, ProductSyncResult.Latest.Error);
        }
    }
}
