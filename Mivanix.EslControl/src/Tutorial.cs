using System.Data;
using Mivanix.EslControl.Languages;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The steps that set up a new system, in order, each done or not as the system stands now.
    /// Page is the web page (controller/action) where the step is carried out.
    /// </summary>
    public static class Tutorial
    {
        public static List<(string Page, string Text, bool Done)> GetSetupSteps()
        {
            DataTable users = TableHelper.Users;
            string templates = Properties.Settings.Default.NormalizedTemplateFolder;
            return new List<(string Page, string Text, bool Done)>
            {
                ("Account/Register", Strings.SetupStepAdministrator, users.Rows.Cast<DataRow>().Any(r => PermissionHelper.RoleIsAdmin(r["ROLE"] as string))),
                ("Database", Strings.SetupStepProductSource,
                    DatabaseSettings.Default.Settings.Data.RefreshMethod is not (null or DataRefreshMethod.Disabled) && ProductTableHelper.DataOk),
                ("EBS", Strings.SetupStepBaseStation, EslNetworkController.BaseStations.Any(bs => bs.Connected)),
                ("Template", Strings.SetupStepTemplates, Directory.Exists(templates) && Directory.EnumerateFiles(templates).Any()),
                ("Link", Strings.SetupStepLinks, TableHelper.Links?.Rows.Count > 0),
            };
        }
    }
}
