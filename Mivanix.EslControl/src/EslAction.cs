namespace Mivanix.EslControl
{
    /// <summary>
    /// Actions on labels chosen by the user.
    /// </summary>
    public static class EslAction
    {
        /// <summary>
        /// Carries out the action on the labels. UNLINK removes their links on the given layers
        /// ("" the default one), or all their links when no layer is given.
        /// </summary>
        public static void Action(ESL_ACTION action, string[] macs, string[] layers)
        {
            if (action != ESL_ACTION.UNLINK)
            {
                throw new ArgumentOutOfRangeException(nameof(action), action, "Not a label action");
            }
            List<EslLink> links;
            lock (LinkTableHelper.LinkTableLockObject)
            {
                Dictionary<ulong, List<EslLink>> index = LinkTableHelper.IndexedLinksByMac;
                links = macs.Select(m => new MAC_Address(m)).Where(m => m.IsValid && index != null && index.ContainsKey(m.Int64))
                    .SelectMany(m => index[m.Int64]).Where(l => layers == null || layers.Length == 0 || layers.Contains(l.Layer ?? "")).ToList();
            }
            EslLink.UnlinkEsls(links);
        }
    }
}
