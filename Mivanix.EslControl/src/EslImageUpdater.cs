namespace Mivanix.EslControl
{
    /// <summary>
    /// Keeps the label list current from the network's label events and marks each label's
    /// image layers with the outcome of their update (Sending, Complete/Success, Error/Failed).
    /// </summary>
    public static class EslImageUpdater
    {
        private static Func<MAC_Address, bool?> _linkResolver;

        public static EslList EslList { get; } = new EslList();

        /// <summary>
        /// Sets how a label's link is looked up: null when the label is not linked, false when it
        /// is linked to a product that is missing, true when linked to an existing product.
        /// </summary>
        public static void SetLinkResolver(Func<MAC_Address, bool?> resolver) => _linkResolver = resolver;

        internal static bool? LinkState(MAC_Address mac)
        {
            try
            {
                return _linkResolver?.Invoke(mac);
            }
            catch (Exception e)
            {
                EslNetworkController.LogException("Link lookup: " + e.Message);
                return null;
            }
        }

        internal static void Start()
        {
            Stop();
            EslNetworkController.EslAssociateEvent += OnLabelEvent;
            EslNetworkController.EslPollEvent += OnLabelEvent;
            EslNetworkController.EslImageUpdateEvent += OnImageUpdate;
            foreach (var esl in EslNetworkController.EslList.Values)
                EslList.Update(esl);
        }

        internal static void Stop()
        {
            EslNetworkController.EslAssociateEvent -= OnLabelEvent;
            EslNetworkController.EslPollEvent -= OnLabelEvent;
            EslNetworkController.EslImageUpdateEvent -= OnImageUpdate;
            EslList.Clear();
        }

        private static void OnLabelEvent(EslBaseStation bs, EslEventArgs e)
        {
            if (e.esl?.MAC != null)
                EslList.Update(e.esl);
        }

        private static void OnImageUpdate(EslBaseStation bs, EslEventArgs e)
        {
            if (e.esl?.MAC == null)
                return;
            EslImageInfo row = EslList.Update(e.esl);
            int at = e.ImageUpdateFailed ? 1 : 0;
            int? id = e.data?.Length > at ? e.data[at] & 0x7F : null;
            foreach (var image in row.Images.Where(i => id == null || (i.Id & 0x7F) == id))
            {
                UpdateFlags keep = image.Status & (UpdateFlags.Pending | UpdateFlags.Queued | UpdateFlags.Released | UpdateFlags.NoRefresh);
                if (e.ImageUpdateCompleted)
                    image.Status = keep | UpdateFlags.Completed | UpdateFlags.Complete | UpdateFlags.Success;
                else if (e.ImageUpdateFailed)
                    image.Status = keep | UpdateFlags.Failed | UpdateFlags.Error | (e.error == EslCmdError.TIMEOUT_ERROR ? UpdateFlags.Timeout : 0);
                else if (e.ImageUpdateQueued || e.ImageUpdateVerifying)
                    image.Status = keep | UpdateFlags.Sending;
            }
        }
    }
}
