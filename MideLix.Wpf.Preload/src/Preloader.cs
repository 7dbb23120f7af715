/*
 * Constructs and discards one object of each of eight types, so calling Load loads their
 * assemblies and runs their type initializers.
 */
namespace MideLix.Wpf.Preload
{
    public static class Preloader
    {
        public static void Load()
        {
            new MideLix.Wpf.Extensions.WpfStylesPreload();
            new MideLix.Wpf.Styles.WpfStylesPreload();
            new MideLix.Wpf.Controls.Preload();
            new MideLix.Wpf.Common.Preload();

            // These come from other namespaces; each object is discarded, leaving only
            // construction's effects.
            new Ac.WpfControls.IntegerUpDown();
            new MideLix.TreeListViewControl.TreeListViewCustom.TextChangedBehavior();
            new MideLix.HelpWindow.ToolTipModlessWindow.HelpItem();
            new Microsoft.Xaml.Behaviors.Media.PlaySoundAction();
        }
    }
}
