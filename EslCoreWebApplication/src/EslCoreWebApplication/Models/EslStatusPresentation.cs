/*
 * Maps an unlinked ESL's offline flag, image presence and update flags to one display state, and
 * then maps that state to a CSS class name.
 */
namespace EslCoreWebApplication.Models
{
    using Mivanix.EslControl;

    internal static class EslStatusPresentation
    {
        /// <summary>
        /// The checks run in priority order and the first match wins: offline beats every flag, and
        /// NoTemplate beats Error and Complete.
        /// </summary>
        internal static UnlinkedImageDisplayState GetUnlinkedImageDisplayState(bool isOffline, bool hasImage, UpdateFlags imageStatus)
        {
            if (isOffline)
            {
                return UnlinkedImageDisplayState.Offline;
            }

            if ((imageStatus & UpdateFlags.NoTemplate) != 0)
            {
                // With NoTemplate set, having an image shows NoTemplate, while having none is
                // shown as Error.
                return hasImage
                    ? UnlinkedImageDisplayState.NoTemplate
                    : UnlinkedImageDisplayState.Error;
            }

            if (!hasImage)
            {
                return UnlinkedImageDisplayState.NoImage;
            }

            if ((imageStatus & UpdateFlags.Error) != 0)
            {
                return UnlinkedImageDisplayState.Failed;
            }

            // Complete is tested before Sending and NotSent, so Complete|Sending yields Complete,
            // while Error|Complete yields Failed.
            if ((imageStatus & UpdateFlags.Complete) != 0)
            {
                return UnlinkedImageDisplayState.Complete;
            }

            if ((imageStatus & (UpdateFlags.Sending | UpdateFlags.NotSent)) != 0)
            {
                return UnlinkedImageDisplayState.Pending;
            }

            // When none of the earlier flags is set, a Timeout counts as Complete and anything
            // else as NoImage.
            return (imageStatus & UpdateFlags.Timeout) != 0
                ? UnlinkedImageDisplayState.Complete
                : UnlinkedImageDisplayState.NoImage;
        }

        /// <summary>
        /// NoImage and any unlisted state map to an empty class.
        /// </summary>
        internal static string GetUnlinkedImageCssClass(UnlinkedImageDisplayState state) => state switch
        {
            UnlinkedImageDisplayState.Pending => "neutral",
            UnlinkedImageDisplayState.Complete => "good",
            UnlinkedImageDisplayState.Failed => "medium",
            UnlinkedImageDisplayState.Error or UnlinkedImageDisplayState.NoTemplate => "bad",
            UnlinkedImageDisplayState.Offline => "inactive",
            _ => string.Empty
        };
    }
}
