/*
 * Implements LookButton's behaviour: building its content, style and size, its default tooltip,
 * and its click routing. On initialization the inherited Button click is forwarded through
 * PreviewClick to the class's own Click event. Unless ContextOnLeftClick is false, a left click
 * also opens the button's ContextMenu while the usual right-click opening is cancelled. Update
 * maps each ButtonLook to a temporary Button from GetButton, GetDoubleButton or a class in
 * SolteLor.LookButtons, keeps its Content, and sets Width and Height from the look and ButtonSize.
 * BarDouble composes two nested LookButtons and moves the first click handler of this button,
 * found by reflection, onto the left one.
 */
using SolteLor.LookButtons;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static SolteLor.LookButton;

namespace SolteLor
{
    public partial class LookButton : Button
    {
        // ********************************************************************
        public LookButton()
        {
            // Runs before any property setter, so it precedes every Update call, which looks up
            // BarButtonStyle and StdButtonStyle in Application.Current.Resources.
            Misc.EnableStyle("Styles/LookButtons.xaml");
        }

        // ********************************************************************
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // LookButton_BaseClick turns each base click into PreviewClick followed by Click.
            base.Click += LookButton_BaseClick;

            if (ContextOnLeftClick)
            {
                // BarDouble is left out, so for that look only its inner triangle button opens the
                // menu (see GetDoubleButton).
                if (Look != ButtonLook.Unset && Look != ButtonLook.BarDouble)
                    Click += LookButton_Click;
                // Handling ContextMenuOpening stops right-click from opening the menu, leaving
                // LookButton_Click as the way it opens.
                ContextMenuOpening += LookButton_ContextMenuOpening;
            }

            // Runs after the properties are set, so it sees the final Look, and an explicitly set
            // ToolTip takes precedence.
            SetDefaultToolTip();
        }

        // ********************************************************************
        private void LookButton_BaseClick(object sender, RoutedEventArgs e)
        {
            // A handled PreviewClick suppresses Click entirely.
            if (RaisePreviewClickEvent())
                return;

            RaiseClickEvent();
        }

        // ********************************************************************
        private void SetDefaultToolTip()
        {
            if (ToolTip != null || AutoToolTip == ToolTipMode.Off)
                return;

            string toolTip;
            switch (Look)
            {
                // Example: ToTop in Auto mode yields the localized top text, a line break, then
                // the localized shift qualifier, a space and the arrow.
                case ButtonLook.ToTop: toolTip = GetToolTip("LookButton_Top_TT", "LookButton_Shift_TT", "↑"); break;
                case ButtonLook.Up: toolTip = GetToolTip("LookButton_Up_TT", "LookButton_Ctrl_TT", "↑"); break;
                case ButtonLook.Down: toolTip = GetToolTip("LookButton_Down_TT", "LookButton_Ctrl_TT", "↓"); break;
                case ButtonLook.ToBottom: toolTip = GetToolTip("LookButton_Bottom_TT", "LookButton_Shift_TT", "↓"); break;

                case ButtonLook.Copy: toolTip = GetToolTip("LookButton_Copy_TT", "LookButton_Ctrl_TT", "C"); break;
                case ButtonLook.Cut: toolTip = GetToolTip("LookButton_Cut_TT", "LookButton_Ctrl_TT", "X"); break;
                case ButtonLook.Paste: toolTip = GetToolTip("LookButton_Paste_TT", "LookButton_Ctrl_TT", "V"); break;

                // BarSelect is also the value of ButtonLook.Menu; option buttons get this single
                // line with no shortcut in both Auto and NoShortCut.
                case ButtonLook.BarSelect: toolTip = Misc.GetLoc("LookButton_Options_TT"); break;

                default: toolTip = null; break;
            }
            ToolTip = toolTip;
        }

        // ********************************************************************
        private string GetToolTip(string commandName, string qualifierName, string text)
        {
            var toolTip = Misc.GetLoc(commandName);
            // Example: Copy in Auto mode gives GetLoc("LookButton_Copy_TT"), a newline, then
            // GetLoc("LookButton_Ctrl_TT") + " C"; NoShortCut returns only the first part.
            if (AutoToolTip != ToolTipMode.NoShortCut)
            {
                toolTip += Environment.NewLine;
                toolTip += Misc.GetLoc(qualifierName) + " " + text;
            }
            return toolTip;
        }

        // ********************************************************************
        private void Update()
        {
            // Example: BarEdit (1003) sets IsBarButton, MainInfo (2003) sets IsMainButton, and Up
            // (13) sets neither.
            IsBarButton  = Look > ButtonLook.BarStartIndex && Look < ButtonLook.MainStartIndex;
            IsMainButton = Look > ButtonLook.MainStartIndex;

            // The style is replaced on every Update, so a Style assigned earlier is overwritten by
            // the next property change; a missing resource yields null from the as-cast.
            if (IsBarButton)
                Style = Application.Current.Resources["BarButtonStyle"] as Style;
            else
                Style = Application.Current.Resources["StdButtonStyle"] as Style;

            Button b;
            // Each case builds a throwaway Button whose Content is reused; Select, Skip, Clear,
            // Save and BarSelect use classes from SolteLor.LookButtons instead of GetButton.
            switch (Look)
            {
                case ButtonLook.Select: b = new Select(); break;
                case ButtonLook.SelectImage: b = GetButton("v", "Wingdings"); break;
                // Thickness(0,0,0,0) equals the default Thickness, so GetButton leaves the margin
                // unset here.
                case ButtonLook.Delete: b = GetButton("\uF033", "Wingdings 2", 20, new Thickness(0, 0, 0, 0), FontWeights.Normal); break;
                case ButtonLook.Edit: b = GetButton("$", "Wingdings 2"); break;
                case ButtonLook.Default: b = GetButton("8", "Wingdings 2"); break;
                case ButtonLook.Send: b = GetButton("R", "Wingdings 3"); break;
                case ButtonLook.Reload: b = GetButton("Q", "Wingdings 3"); break;
                case ButtonLook.Read: b = GetButton("H", "Wingdings 3"); break;
                case ButtonLook.SelectFolder: b = GetButton("1", "Wingdings", 13); break;
                case ButtonLook.SelectDialog: b = GetButton("+", "Wingdings 2", new Thickness(0, -4, 0, 0)); break;
                case ButtonLook.Skip: b = new Skip(); break;

                case ButtonLook.Up: b = GetButton("#", "Wingdings 3"); break;
                case ButtonLook.Down: b = GetButton("$", "Wingdings 3"); break;
                case ButtonLook.ToTop: b = GetButton("+", "Wingdings 3"); break;
                case ButtonLook.ToBottom: b = GetButton(",", "Wingdings 3"); break;

                // A null font falls back to Segoe UI in GetButton.
                case ButtonLook.Copy: b = GetButton("^C", null, 14); break;
                case ButtonLook.Cut: b = GetButton("^X", null, 14); break;
                case ButtonLook.Paste: b = GetButton("^V", null, 14); break;
                case ButtonLook.Import: b = GetButton("R", "Wingdings 3"); break;
                case ButtonLook.Info: b = GetButton("i", "Webdings"); break;
                case ButtonLook.Stop: b = GetButton("■", null, new Thickness(0, -2, 0, 0)); break;
                case ButtonLook.Clear: b = new Clear(); break;
                case ButtonLook.CopyElement: b = GetButton("C", "Wingdings 3", 20, new Thickness(0, 3, 0, 0), FontWeights.Normal); break;
                case ButtonLook.ShowPreview: b = GetButton("1", "Webdings", 20, new Thickness(1, -2, 0, 0), FontWeights.Normal); break;
                case ButtonLook.Add: b = GetButton("É", "Wingdings 2", new Thickness(0, 0, 0, 0)); break;
                case ButtonLook.Save: b = new Save(); break;

                case ButtonLook.BarSelect: b = new BarSelect(); break;
                case ButtonLook.BarDelete: b = GetButton("\uF033", "Wingdings 2", new Thickness(0, 0, 0, 0)); break;
                case ButtonLook.BarEdit: b = GetButton("$", "Wingdings 2", 15); break;

                // Reads Char as it is now; setting Char later runs Update again and rebuilds this
                // content.
                case ButtonLook.BarChar: b = GetButton(Char, null, new Thickness(0, -4, 0, 0)); break;
                case ButtonLook.BarTriangle: b = GetButton("▼", null, 6); break;
                case ButtonLook.BarDouble: b = GetDoubleButton(this); break;
                case ButtonLook.BarText: b = GetButton(Char, null, 14, new Thickness(2, -2, 2, 0), FontWeights.Normal); break;
                case ButtonLook.BarDefault: b = GetButton("8", "Wingdings 2", 14, new Thickness(0, -1, 0, 0), FontWeights.Normal); break;

                case ButtonLook.MainSave: b = GetButton("<", "Wingdings", 28, new Thickness(0, -2, 0, 0), FontWeights.Normal); break;
                case ButtonLook.MainManual: b = GetButton("?", null, 27, new Thickness(0, -6, 0, 0), FontWeights.Bold); break;
                case ButtonLook.MainInfo: b = GetButton("i", "Webdings", 26); break;


                // Any look without a case gets an empty Button, so Content becomes null.
                default: b = new Button(); break;
            }

            if (b != null)
            {
                // Only the Content of the temporary button is kept; its other properties are
                // discarded, except Width for BarDouble and BarText.
                Content = b.Content;

                var size = Size;
                // Example: Look Up with Size Auto is neither bar nor main, so it resolves to Small
                // and becomes 20 by 20.
                if (size == ButtonSize.Auto)
                    size = IsBarButton ? ButtonSize.Bar : (IsMainButton ? ButtonSize.Main : ButtonSize.Small);

                if (Look == ButtonLook.BarDouble)
                {
                    // The group Button's Width is never set and stays NaN, so the width follows
                    // the two inner buttons while the height is fixed.
                    Width = b.Width;
                    Height = 17;
                    return;
                }

                if (Look == ButtonLook.BarText)
                {
                    // BarText likewise lets its width follow the text while keeping bar height.
                    Width = b.Width;
                    Height = 17;
                    return;
                }

                // Auto has been resolved above, so each named size reaches its own case here.
                switch (size)
                {
                    case ButtonSize.Bar: Width = 18; Height = 17; break;
                    case ButtonSize.BarNarrow: Width = 10; Height = 17; break;
                    case ButtonSize.Small: Width = 20; Height = 20; break;
                    case ButtonSize.Big: Width = 24; Height = 24; break;
                    case ButtonSize.Main: Width = 30; Height = 30; break;
                }
            }
        }

        // ********************************************************************
        private Button GetDoubleButton(LookButton lookButton)
        {
            // The outer Button is only a borderless container; Update keeps its Content (the
            // StackPanel) and its Width.
            var group = new Button();
            group.Height = 17;
            group.BorderThickness = new Thickness(0);
            group.Margin = new Thickness(4, 0, 4, 0);
            group.Padding = new Thickness(0);

            var panel = new StackPanel() { Orientation = Orientation.Horizontal };

            // b1 gets Look first and Char afterwards, so its second Update rebuilds the BarChar
            // content with the text.
            var b1 = new LookButton() { Look = ButtonLook.BarChar };
            b1.Margin = new Thickness(-1, -1, 0, 0);
            b1.Char = lookButton.Char;
            panel.Children.Add(b1);

            // get the click handler and remove it from the assignment to the button
            if (clickHandler == null)
                clickHandler = RemoveClickEvents(this);
            // clickHandler is cached because the handlers are detached on the first call, and
            // later Update runs would find none; only the first handler found is forwarded to b1.
            if (clickHandler != null)
                b1.Click += clickHandler;

            // The triangle shares this button's ContextMenu and, as a LookButton with
            // ContextOnLeftClick and a look other than Unset or BarDouble, wires its own menu
            // opening when it initializes.
            var b2 = new LookButton()
            {
                Look = ButtonLook.BarTriangle,
                Size = ButtonSize.BarNarrow,
                Margin = new Thickness(-1, -1, -1, 0),
                ContextMenu = lookButton.ContextMenu,
                ContextOnLeftClick = true,
            };
            
            // Also runs this outer button's LookButton_Click, so this button's PreviewClick can
            // veto the opening, and b2 is passed on as the sender.
            b2.Click += LookButton_Click;

            panel.Children.Add(b2);

            group.Content = panel;
            return group;
        }

        /// <summary>
        /// Kept across Update calls for the lifetime of this button; null until a BarDouble build
        /// finds a handler.
        /// </summary>
        RoutedEventHandler clickHandler = null;


        // ********************************************************************
        private void B2_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        // ********************************************************************
        private Button GetButton(string text, string font, Thickness padding) => 
            GetButton(text, font, 0, padding, new FontWeight());

        // ********************************************************************
        private Button GetButton(string text, string font, double fontSize = 16, FontWeight weight = new FontWeight())
        {
            return GetButton(text, font, fontSize, new Thickness(), weight);
        }

        // ********************************************************************
        private Button GetButton(string text, string font, double fontSize, Thickness padding, FontWeight weight)
        {
            if (font == null)
                font = "Segoe UI";

            var button = new Button();
            var textBlock = new TextBlock()
            {
                Text = text,
                FontFamily = new FontFamily(font),
            };

            // A font size of 0, a default FontWeight and an all-zero Thickness mean the value was
            // not given, and the TextBlock keeps its inherited value; the padding-only overload
            // passes size 0, so SelectDialog keeps the inherited font size.
            if (fontSize != 0)
                textBlock.FontSize = fontSize;
            if (weight != new FontWeight())
                textBlock.FontWeight = weight;
            if (padding != new Thickness())
                textBlock.Margin = padding;

            button.Content = textBlock;
            return button;
        }


        // ********************************************************************
        private void LookButton_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        // ********************************************************************
        private void LookButton_Click(object sender, RoutedEventArgs e)
        {
            // On a normal click this is the second raise of PreviewClick, because
            // LookButton_BaseClick raised it before Click reached this handler.
            if (RaisePreviewClickEvent())
                return;

            if (ContextMenu != null)
            {
                // Gives the menu this button's DataContext only when it has none, so a context set
                // explicitly is kept.
                if (ContextMenu.DataContext == null)
                    ContextMenu.DataContext = DataContext;
                ContextMenu.Open(sender);
            }
        }

        // ********************************************************************
        private RoutedEventHandler RemoveClickEvents(Button b)
        {
            // Reads the handlers of ButtonBase.ClickEvent, which is separate from this class's own
            // ClickEvent.
            var handlers = GetRoutedEventHandlers(b, System.Windows.Controls.Primitives.ButtonBase.ClickEvent);
            // A missing handler store and an empty handler array both lead to null.
            if (handlers == null)
                return null;
            // Every handler is detached, but only the first is returned.
            foreach (var item in handlers)
                b.Click -= item.Handler as RoutedEventHandler;
            if (handlers.Length == 0)
                return null;
            return handlers[0].Handler as RoutedEventHandler;
        }

        // ********************************************************************
        /// <summary>
        /// Gets a list of routed event handlers for this instance.
        /// </summary>
        /// <param name="element">Element for which to obtain the event handlers.</param>
        /// <param name="routedEvent">Routed event for which to obtain the event handlers.</param>
        /// <returns>List of backing routed event handlers.</returns>
        public static RoutedEventHandlerInfo[] GetRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
        {
            // Get the EventHandlersStore instance which holds event handlers for the specified element.
            object eventHandlersStore = typeof(UIElement).GetProperty(
                       "EventHandlersStore", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(element, null);

            // If there are no event handlers currently attached to this element, return an empty list.
            if (eventHandlersStore == null)
                return null;

            // Invoke the GetRoutedEventHandlers method on the EventHandlersStore instance and return the array returned.
            object array = eventHandlersStore.GetType().GetMethod(
                      "GetRoutedEventHandlers", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(
                      eventHandlersStore, new object[] { routedEvent });
            // Both member lookups target non-public members of UIElement's handler store, reached
            // only through reflection.
            return (RoutedEventHandlerInfo[])array;
        }
    }
}
