using System.Data;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using EslCoreWebApplication.General;
using Microsoft.AspNetCore.Http;
using Mivanix.EslControl;
using Mivanix.EslControl.Languages;
using Mivanix.EslControl.Properties;

namespace EslCoreWebApplication.Services
{
    /// <summary>
    /// Link uploads as CSV: per line MAC, ID and (while layering is on) layer, split by the
    /// database settings' field separator; a first line that holds no MAC address is a header.
    /// A file named "links.csv" replaces the link table (links it does not name are removed), any
    /// other changes the named links. Labels not linked yet count against the licence's limit:
    /// past it the whole upload is refused. Results are "OK" or "ERROR: ...".
    /// </summary>
    public class LinksCsvUploadService
    {
        public EslServerApiObject ProcessUploadedLinkFile(string filePath)
        {
            bool replace = string.Equals(Path.GetFileName(filePath), "links.csv", StringComparison.OrdinalIgnoreCase);
            var result = new EslServerApiObject { Action = replace ? "REPLACE_LINKS" : "CHANGE_LINKS" };
            List<EslLink> links = Parse(File.ReadAllText(filePath), out string error);
            if (links == null)
            {
                result.Result = error;
                return result;
            }
            lock (LinkTableHelper.LinkTableLockObject)
            {
                DataTable table = TableHelper.Links;
                if (table == null)
                {
                    result.Result = "ERROR: The link table is not available";
                    return result;
                }
                var added = links.Where(l => LinkTableHelper.FindLinkRow(l.MAC.ToString(), l.Layer) == null).ToList();
                int color = added.Count(l => l.Variant.Width > 296);
                if (LicenseController.LicenseESLLimitReached(table, added.Count - color, color))
                {
                    result.Result = "ERROR: " + Strings.CantLinkLicense;
                    return result;
                }
                var named = new HashSet<string>(links.Select(l => l.MAC.ToString() + "\u001F" + (l.Layer ?? "")));
                List<EslLink> removed = replace ? LinkTableHelper.IndexedLinksByMac.Values.SelectMany(l => l).Where(l => !named.Contains(l.MAC.ToString() + "\u001F" + (l.Layer ?? ""))).ToList() : new List<EslLink>();
                result.Param2 = (removed.Count > 0 ? EslLink.LinkEsls(removed, true) : 0).ToString();
                result.Param1 = EslLink.LinkEsls(links).ToString();
                result.Result = "OK";
            }
            return result;
        }

        /// <summary>Stores the uploaded file and changes the links it names.</summary>
        public async Task<EslServerApiObject> UploadChangeLinkFileAsync(IFormFile file)
        {
            return ProcessUploadedLinkFile(await UploadFile.Upload(file, $"link_{DateTime.Now:yyyyMMdd_HHmmss}.csv"));
        }

        /// <summary>Stores the uploaded file as links.csv and replaces the link table with it.</summary>
        public async Task<EslServerApiObject> UploadReplacementLinkFileAsync(IFormFile file)
        {
            return ProcessUploadedLinkFile(await UploadFile.Upload(file, "links.csv"));
        }

        private static List<EslLink> Parse(string csv, out string error)
        {
            error = null;
            var links = new List<EslLink>();
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = DatabaseSettings.Default.Settings.FieldSeparatorChar.ToString(),
                BadDataFound = null,
            };
            using var parser = new CsvParser(new StringReader(csv ?? ""), config);
            while (parser.Read())
            {
                string[] record = parser.Record;
                var mac = new MAC_Address(record[0]);
                if (!mac.IsValid && parser.Row == 1)
                {
                    continue;
                }
                if (!mac.IsValid || record.Length < 2 || string.IsNullOrWhiteSpace(record[1]))
                {
                    error = "ERROR: Line " + parser.Row + " needs a valid MAC address and an ID.";
                    return null;
                }
                string layer = Settings.Default.Layering ? (record.Length > 2 ? record[2].Trim() : "") : null;
                links.Add(new EslLink(record[1].Trim(), EslNetworkController.EslVariantByAddress(mac), mac, layer));
            }
            if (links.Count == 0)
            {
                error = "ERROR: The CSV holds no links.";
                return null;
            }
            return links;
        }
    }
}
