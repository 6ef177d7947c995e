/*
 * Resolves the signed-in user for the controllers built on it. A deployment-admin session is
 * checked first and gets a created admin user. Any other session's "user" name is looked up in the
 * users table, and that row is copied into a new User, together with the user's current
 * notifications.
 */
using System.Data;
using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Base of the controllers that work with the signed-in user (session key "user").
    /// </summary>
    public abstract class UserController : Controller
    {
        /// <summary>
        /// The signed-in user, or null when the session names no known account.
        /// </summary>
        protected User GetUser()
        {
            // This check comes before the session name is read, so a deployment-admin session gets
            // the created admin user whatever "user" the session holds, or when it holds none.
            if (DeploymentAdminAuthentication.IsDeploymentAdminSession(HttpContext))
            {
                return DeploymentAdminAuthentication.CreateDeploymentAdminUser();
            }
            return GetUser(HttpContext.Session.GetString("user"));
        }

        protected User GetUser(string username)
        {
            // Rows.Find searches by the users table's primary key. A null or empty name skips the
            // lookup, and both that and a name with no row give null.
            DataRow row = string.IsNullOrEmpty(username) ? null : TableHelper.Users.Rows.Find(username);
            if (row == null)
            {
                return null;
            }
            // AUTOUPDATE and COLORBLIND stay null when the column holds DBNull, so an unset
            // preference can be told apart from false. Each call builds a new User and fetches the
            // notifications again.
            return new User
            {
                Username = (string)row["USER"],
                Role = Convert.ToString(row["ROLE"]),
                Image = row["IMG"] as byte[],
                ApiKeyHash = row["APIKEYHASH"] as string,
                Language = row["LANGUAGE"] as string,
                AutoUpdate = row["AUTOUPDATE"] is DBNull ? null : DatabaseHelper.ReadDatabaseBool(row["AUTOUPDATE"]),
                Colorblind = row["COLORBLIND"] is DBNull ? null : DatabaseHelper.ReadDatabaseBool(row["COLORBLIND"]),
                Notifications = NotificationsHandler.GetNotifications((string)row["USER"]).Select(NotificationModel.From).ToList(),
            };
        }
    }
}
