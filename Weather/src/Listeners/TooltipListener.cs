/*
 * Declares one parameterless callback that requests showing a tooltip.
 */
namespace Weather.Listeners
{
    interface TooltipListener
    {
        void ShowToolTip();
    }

}
