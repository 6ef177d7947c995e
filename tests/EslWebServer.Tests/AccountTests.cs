using System.Data;
using System.Net;
using System.Text.Json;
using Mivanix.EslControl;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class AccountTests
    {
        private const string Password = "Secret-123";

        private static async Task<HttpResponseMessage> Post(HttpClient client, string url, params (string, string)[] fields)
        {
            return await client.PostAsync(url, Form(fields));
        }

        private static Task<HttpResponseMessage> Register(HttpClient admin, string username, string role)
        {
            return Post(admin, "/Account/Register", ("username", username), ("password", Password), ("passwordConfirm", Password), ("role", role));
        }

        [Fact]
        public async Task FirstAdministratorIsRegisteredOnAnEmptySystem()
        {
            using AppFactory factory = new();
            HttpClient setup = await factory.CreateBrowserAsync();
            Assert.Contains("ADMIN", await setup.GetStringAsync("/Account/Login"));

            HttpResponseMessage login = await Post(setup, "/Account/Authenticate", ("Username", "admin"), ("Password", "admin"));
            Assert.Equal("/Account/Register", await login.Content.ReadAsStringAsync());
            Assert.Contains("GetRoles", await setup.GetStringAsync("/Account/Register"));
            Assert.Contains("User", await setup.GetStringAsync("/Account/GetRoles"));

            // The first account becomes an administrator whatever role was asked for.
            HttpResponseMessage registered = await Register(setup, "Alice", "User");
            JsonElement reply = JsonDocument.Parse(await registered.Content.ReadAsStringAsync()).RootElement;
            Assert.True(reply.GetProperty("isFirstUser").GetBoolean());
            Assert.Equal("/Account/Login?firstUserCreated=True", reply.GetProperty("nextUrl").GetString());
            Assert.True(PermissionHelper.RoleIsAdmin((string)TableHelper.Users.Rows.Find("alice")["ROLE"]));
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(setup, "/Account/Authenticate", ("Username", "ADMIN"), ("Password", "ADMIN"))).StatusCode);
        }
    }
}
