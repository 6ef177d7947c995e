namespace EslCoreWebApplication.Models
{
    using Mivanix.EslControl;
    using System.Collections.Generic;

    /// <summary>
    /// Shared layer data for the add and edit layer views.
    /// </summary>
    public abstract class EslLayerBasic
    {
        /// <summary>
        /// For variants which don't support layering, there is a single layer called "".
        /// </summary>
        public Dictionary<string, string>? LayersAvailableForVariant { get; private set; }

        public void SetLayersAvailableForVariant(MAC_Address? mac)
        {
            // Depends on the variant of the given address; a variant without layering yields the
            // single "" layer.
            this.LayersAvailableForVariant = Template.GetLayersAvailableForVariant(mac);
        }

        /// <summary>
        /// List of layers already used for this ESL.
        /// Add layer view only lists the remaining unused layers.
        /// </summary>
        public List<string> LayersInUse { get; set; } = [];
    }

    public class EslLayerEditModel : EslLayerBasic
    {
        /// <summary>
        /// Returned from JavaScript functions. There is no automatic binding.
        /// </summary>
        public EslLink ExistingLink { get; set; } = null!;
    }

    public class EslLayerAddModel : EslLayerBasic
    {
        public string? UID { get; set; }
        public string UMAC { get; private set; }

        public EslLayerAddModel(string uMAC)
        {
            MAC_Address dut = new(uMAC);
            // Valid addresses use the short form, invalid ones the long form, so the add view
            // always gets some text to show.
            this.UMAC = dut.IsValid ? dut.ToString() : dut.ToLongString();
        }
    }
}
