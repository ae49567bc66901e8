/*
 * Forces a WPF element to finish pending render-priority work by synchronously invoking an empty
 * delegate on its dispatcher.
 */
using System;
using System.Windows;

namespace Installer
{
    public static class ExtensionMethods
    {

        private static Action EmptyDelegate = delegate () { };

        public static void Refresh(this UIElement uiElement)
        {

            uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);

        }

    }
}
