using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;

using Mivanix.EslControl;
using Mivanix.EslControl.Languages;

namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The explicit values are fixed so stored or sent numbers keep their meaning if members are
    /// reordered.
    /// </summary>
    public enum TableTypeEnum
    {
        Other = 0,
        ProductsTableEditable = 1,
        ProductsTable = 2,
        LinksTable = 3,
        // The names the table contents view checks: the editable products table (link, edit and
        // delete per row, add row) and the links table (change MAC, relink, unlink).
        TableWithControls = ProductsTableEditable,
        TableWithLinkControls = LinksTable,
    }

    /// <summary>
    /// Image display states for an unlinked label, from pending and complete to failed, offline or
    /// having no template.
    /// </summary>
    internal enum UnlinkedImageDisplayState
    {
        NoImage,
        Pending,
        Complete,
        Failed,
        Offline,
        Error,
        NoTemplate
    }
}
