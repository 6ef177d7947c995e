namespace Mivanix.EslControl
{
    /// <summary>
    /// A connection profile: an SQL database (optionally over SSH), an SFTP server or a CSV over HTTP.
    /// </summary>
    public class Connection
    {
        public Sql Sql { get; set; } = new Sql();

        public Ssh Ssh { get; set; } = new Ssh();

        public ApiCsv ApiCsv { get; set; }
    }
}
