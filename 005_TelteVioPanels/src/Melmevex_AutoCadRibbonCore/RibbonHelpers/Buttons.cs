using System;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.Windows;

namespace Melmevex_AutoCadRibbonCore.RibbonHelpers
{
    public static class Buttons
    {
        /// <summary>
        /// A ribbon button that runs commandHandler (a command name of the plug-in) when pressed.
        /// Its Id is the command name; the tooltip shows the description, the hover image and the help.
        /// </summary>
        public static RibbonButton CreateRibbonButton(string text, string description, string commandHandler, Orientation orientation,
            RibbonItemSize size, ImageSource image, ImageSource image16, ImageSource imageHover, ImageSource image16Hover, Uri helpSource,
            bool showText = true)
        {
            return new RibbonButton
            {
                Id = commandHandler,
                Text = text,
                Description = description,
                ShowText = showText,
                ShowImage = true,
                Orientation = orientation,
                Size = size,
                LargeImage = image,
                Image = image16,
                CommandParameter = commandHandler,
                CommandHandler = new RibbonCommandHandler(),
                ToolTip = new RibbonToolTip
                {
                    Title = text,
                    Content = description,
                    Command = commandHandler,
                    ExpandedImage = size == RibbonItemSize.Large ? imageHover : image16Hover,
                    HelpSource = helpSource
                }
            };
        }
    }
}
