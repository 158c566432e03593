/*
 * Builds scrollable form pages by appending labels, buttons, switches, entries and grouped
 * sections to a vertical StackLayout, with each view's text looked up by a key made from the page
 * name. Every builder goes through AddView, which registers named views for later lookup and
 * places the view by shared cursor state. If a one-shot ContentView target is set, the view fills
 * it. Otherwise it goes into the current layout if one is set, and into the root stack if not.
 * Sections and subsections move that cursor, so callers must pair AddSection with EndSection and
 * AddSubSection with EndSubSection, adding children in between.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Switch = Xamarin.Forms.Switch;

namespace telvelio
{
    class StackPage : BaseContentPage
    {
        /// <summary>
        /// Fills the whole absolute layout through proportional bounds and holds the root
        /// StackLayout as its content, either from construction or from InitalizeDone.
        /// </summary>
        ExtendedScrollView scrollView;
        /// <summary>
        /// When true, OnRotated leaves the root padding alone, so a subclass can keep custom
        /// padding across rotations.
        /// </summary>
        protected bool DisableAutoPadding;
        /// <summary>
        /// Named views registered by AddView, AddSwitch and AddSubmitButton; a later view with the
        /// same name replaces the earlier entry.
        /// </summary>
        Dictionary<string, View> viewItems = new Dictionary<string, View>();
        Dictionary<string, SubSection> subSections = new Dictionary<string, SubSection>();
        Dictionary<string, Section> sections = new Dictionary<string, Section>();

        /// <summary>
        /// With lazyInit true the stack is built but not attached to the scroll view until
        /// InitalizeDone runs, so views can be added before the page lays them out.
        /// </summary>
        public StackPage(string name, bool lazyInit = true) : base(name)
        {
            StackLayout = new StackLayout();
            StackLayout.Spacing = 0;
            StackLayout.Padding = new Thickness(AppConstants.BorderMargin, 0, AppConstants.BorderMargin, 0);
            scrollView = new ExtendedScrollView();
            scrollView.Padding = new Thickness(0);
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.SizeProportional);
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            Absolute.Children.Add(scrollView);
            // With lazyInit false the stack is attached immediately; InitalizeDone then finds
            // Content already set and does nothing.
            if (!lazyInit)
            {
                scrollView.Content = StackLayout;
            }
            done = true;
        }

        protected StackLayout StackLayout
        {
            get; private set;
        }

        /// <summary>
        /// Attaches the root stack only if the constructor deferred it, so calling this more than
        /// once does not reassign content.
        /// </summary>
        protected override void InitalizeDone()
        {
            if (scrollView.Content == null)
            {
                scrollView.Content = StackLayout;
            }
        }

        public override void ThemeChanged()
        {
            base.ThemeChanged();
            // Hands the root stack, which holds the views built through this class, to
            // PropagateThemeChange after the base page has handled the change.
            PropagateThemeChange(StackLayout);
        }

        protected override void OnRotated(double width, double height)
        {
            // Restores the default side margins and zero vertical padding on each rotation unless
            // the flag is set.
            if (!DisableAutoPadding)
            {
                StackLayout.Padding = new Thickness(AppConstants.BorderMargin, 0, AppConstants.BorderMargin, 0);
            }
        }

        /// <summary>
        /// Returns null both when the name is unregistered and when the registered view is not a T,
        /// so callers cannot tell the two cases apart.
        /// </summary>
        protected T GetView<T>(string name) where T : View
        {
            return GetView(name) as T;
        }

        protected View GetView(string name)
        {
            View view = null;
            // TryGetValue leaves view null on a miss; a null name throws ArgumentNullException
            // from the dictionary.
            viewItems.TryGetValue(name, out view);
            return view;
        }

        public ExtendedLabel AddLabel(string name)
        {
            // The label text comes from T with the key pageName + ".Views." + name, so the same
            // name serves as lookup key and translation key.
            return AddLabel(name, T(pageName + ".Views." + name));
        }

        public ExtendedLabel AddLabel(string name, string text)
        {
            var label = new ExtendedLabel();
            label.Text = text;
            label.TextColor = Theme.TextColor;
            label.FontSize = App.NormalTextSize;
            // The ThemeColor tag is set alongside the concrete TextColor so the label carries
            // which theme slot it uses.
            label.ThemeColor = ThemeColor.TextColor;
            AddView(label, name);
            return label;
        }

        /// <summary>
        /// With the default null name the translation key ends in ".Views." and the label is not
        /// registered, since AddView skips blank names.
        /// </summary>
        public ExtendedLabel AddInfoLabel(string name = null)
        {
            var label = AddLabel(name);
            label.FontSize = App.NormalTextSize;
            label.TextColor = Theme.TextColor;
            return label;
        }

        protected Image AddImage(string name, Func<Task> action = null, Action<Image> style = null)
        {
            var image = new ExtendedImage();
            if (action != null)
            {
                var tapRecognizer = new TapGestureRecognizer();
                // The handler is async void, so an exception thrown by the awaited action is not
                // observed by the caller that built the image.
                tapRecognizer.Tapped += async (sender, e) =>
                {
                    await action();
                };
                image.GestureRecognizers.Add(tapRecognizer);
            }
            if (style != null)
            {
                // The style callback runs before AddView, so it can set layout properties before
                // the image joins its parent.
                style(image);
            }
            AddView(image, name);
            return image;
        }

        protected BoxView AddBox(string name, Color color, Func<Task> action = null)
        {
            var box = new BoxView();
            box.Color = color;
            if (action != null)
            {
                var tapRecognizer = new TapGestureRecognizer();
                tapRecognizer.Tapped += async (sender, e) =>
                {
                    await action();
                };
                box.GestureRecognizers.Add(tapRecognizer);
            }
            AddView(box, name);
            return box;
        }

        /// <summary>
        /// The new ContentView is first placed like any other view, then becomes a one-shot target:
        /// the next AddView call fills it and clears the target again.
        /// </summary>
        protected ContentView AddContentView(string name = null)
        {
            var layout = new ContentView();
            AddView(layout, name);
            currentConentView = layout;
            return layout;
        }

        /// <summary>
        /// After this call every added view goes inside the new layout until EndCurrentLayout or
        /// SetCurrentLayout moves the cursor.
        /// </summary>
        protected StackLayout AddStackLayout()
        {
            var layout = new StackLayout();
            layout.Padding = new Thickness(0,0,0,0);
            layout.Spacing = 0;
            AddView(layout, null);
            currentLayout = layout;
            return layout;
        }

        protected SubSection GetSubSection(string name)
        {
            SubSection value = null;
            if (subSections.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Removes the subsection's layout only from the given section's body, so the subsection
        /// must have been added while that body was the current layout for the removal to take
        /// effect.
        /// </summary>
        protected void RemoveSubSection(string name, Section section)
        {
            SubSection subsection = GetSubSection(name);
            if (subsection != null)
            {
                subSections.Remove(name);
                section.Body.Children.Remove(subsection.Layout);
            }
        }

        /// <summary>
        /// A caller-supplied SubSection object is reused and filled in; a duplicate name overwrites
        /// the dictionary entry but leaves the earlier layout on screen.
        /// </summary>
        protected SubSection AddSubSection(string name, SubSection subSection = null)
        {
            if (subSection == null)
            {
                subSection = new SubSection();
            }
            // The layout is created inside whatever layout is current, normally a section body,
            // and becomes the current layout itself.
            var layout = AddStackLayout();
            subSections[name] = subSection;
            subSection.Layout = layout;
            subSection.Name = name;
            return subSection;
        }

        /// <summary>
        /// Returns the cursor to the enclosing section's body without adding it again, since it is
        /// already a child of the section layout.
        /// </summary>
        protected void EndSubSection(Section section)
        {
            EndCurrentLayout();
            SetCurrentLayout(section.Body, false);
        }

        ContentView currentConentView;
        Layout<View> currentLayout;

        /// <summary>
        /// Pass add as false when the layout already has a parent; adding it twice through AddView
        /// would insert it into a second parent.
        /// </summary>
        protected void SetCurrentLayout(Layout<View> layout, bool add = true)
        {
            if (add)
            {
                AddView(layout, null);
            }
            currentLayout = layout;
        }

        /// <summary>
        /// With no current layout, AddView falls back to the root stack.
        /// </summary>
        protected void EndCurrentLayout()
        {
            currentLayout = null;
        }

        protected View AddView(View view, string name = null)
        {
            // Whitespace or null names are placed but not registered.
            if (!string.IsNullOrWhiteSpace(name))
            {
                viewItems[name] = view;
            }
            // The ContentView target takes priority over the current layout and is consumed by a
            // single view; a second view goes back to normal placement.
            if (currentConentView != null)
            {
                currentConentView.Content = view;
                currentConentView = null;
                return view;
            }
            if (currentLayout != null)
            {
                currentLayout.Children.Add(view);
            }
            else
            {
                StackLayout.Children.Add(view);
            }
            return view;
        }

        /// <summary>
        /// The default height, App.SpacerHeight, draws a hairline.
        /// </summary>
        public Spacer AddSpacer(double height = App.SpacerHeight, string name = null)
        {
            var spacer = new Spacer(height);
            AddView(spacer, name);
            return spacer;
        }

        /// <summary>
        /// Rulers are never registered by name, so they can only be reached through the returned
        /// object.
        /// </summary>
        public Ruler AddRuler()
        {
            var ruler = new Ruler();
            AddView(ruler, null);
            return ruler;
        }

        /// <summary>
        /// When true, AddTextButton lets its row grow with the text instead of using a fixed
        /// ButtonHeight row.
        /// </summary>
        protected bool TextButtonAutoHeight;

        protected Section GetSection(string name)
        {
            Section value = null;
            if (sections.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Only the section's layout leaves the root stack; the entry stays in the sections
        /// dictionary, so GetSection still returns it after removal.
        /// </summary>
        public void RemoveSection(string name)
        {
            Section section = GetSection(name);
            if (section != null)
            {
                StackLayout.Children.Remove(section.Layout);
            }
        }

        /// <summary>
        /// Empties the body and drops the last child of the section layout. After EndSection that
        /// child is the closing spacer, so the section can be refilled with SetSection and closed
        /// again with EndSection without doubling the spacer.
        /// </summary>
        protected Section ClearSection(string name)
        {
            Section section = GetSection(name);
            if (section != null)
            {
                section.Body.Children.Clear();
                var c = section.Layout.Children;
                // Layout always has at least header and body after AddSection, so the count here
                // is at least two.
                c.RemoveAt(c.Count - 1);
                return section;
            }
            return null;
        }

        /// <summary>
        /// Reopens an existing section for more children by making its body current; returns null
        /// and leaves the cursor unchanged if the name is unknown.
        /// </summary>
        protected Section SetSection(string name)
        {
            Section section = GetSection(name);
            if (section != null)
            {
                SetCurrentLayout(section.Body, false);
                return section;
            }
            return null;
        }

        /// <summary>
        /// Defaults to true, so switch rows grow with their label text unless a page turns this
        /// off.
        /// </summary>
        protected bool SwitchAutoHeight = true;

        /// <summary>
        /// The section layout is inserted into the root stack directly, not through AddView, so it
        /// ignores any current layout or ContentView target. An index of -1 or below appends; an
        /// index of 0 or more inserts at that position. A duplicate name replaces the earlier
        /// dictionary entry.
        /// </summary>
        public Section AddSection(string name = "", Section section = null, int index = -1)
        {
            if (section == null)
            {
                section = new Section();
            }
            sections[name] = section;
            section.Name = name;
            var layout = new StackLayout();
            layout.Padding = new Thickness(0, 0, 0, 0);
            layout.Spacing = 0;
            if (index >= 0)
            {
                StackLayout.Children.Insert(index, layout);
            }
            else
            {
                StackLayout.Children.Add(layout);
            }

            // The header is framed by 5-unit spacers above and below the title label.
            var headerLayout = new StackLayout();
            headerLayout.Children.Add(new Spacer(5));
            headerLayout.Padding = new Thickness(0);
            headerLayout.Spacing = 0;
            var header = new StackLayout();
            header.Padding = new Thickness(0, 0, 0, 0);
            header.Spacing = 0;

            var headerText = new ExtendedLabel();
            // The title comes from the translation key pageName + ".Views." + name, so the default
            // empty name looks up the key ending in ".Views.".
            headerText.Text = T(pageName + ".Views." + name);
            headerText.TextColor = Theme.SectionColor;
            headerText.FontSize = AppConstants.TickerNameTextSize;
            headerText.FontFamily = App.DefaultFont();

            header.Children.Add(headerText);
            headerLayout.Children.Add(header);
            headerLayout.Children.Add(new Spacer(5));

            layout.Children.Add(headerLayout);
            var body = new StackLayout();
            body.Padding = new Thickness();
            body.Spacing = 0;
            layout.Children.Add(body);
            // Leaves the body as the current layout, so views added until EndSection land inside
            // this section.
            SetCurrentLayout(body, false);

            section.Header = header;
            section.HeaderText = headerText;
            section.Body = body;
            section.HeaderLayout = headerLayout;
            section.Layout = layout;
            return section;
        }

        /// <summary>
        /// Adds a 5-unit spacer at the end of the body, then appends a closing spacer to the
        /// section layout itself. That spacer is 0.5 high and ruler-colored when addSpacer is true,
        /// and 0 high otherwise. Afterwards the cursor is cleared, so later views go to the root
        /// stack.
        /// </summary>
        public void EndSection(Section section, bool addSpacer = false)
        {
            // The body is made current again here because the cursor may have moved into a
            // subsection or other nested layout since AddSection.
            SetCurrentLayout(section.Body, false);
            AddSpacer(5);
            EndCurrentLayout();
            SetCurrentLayout(section.Layout, false);

            var spacer = AddSpacer(addSpacer ? .5 : 0);
            if (addSpacer)
            {
                spacer.BackgroundColor = Theme.RulerColor;
            }
            EndCurrentLayout();
        }

        /// <summary>
        /// With an empty or null detail the label shows plain text at normal size. Otherwise it
        /// shows two bold lines: the text in the text color, and beneath it the detail in the base
        /// color at micro size.
        /// </summary>
        protected void SetLabelText(Label label, string text, string detail)
        {
            if (string.IsNullOrEmpty(detail))
            {
                label.Text = text;
                // FormattedText is cleared so the plain Text set above is the one displayed.
                label.FormattedText = null;
                label.FontSize = App.NormalTextSize;
            }
            else
            {
                label.FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = text,
                            ForegroundColor = Theme.TextColor,
                            FontSize = App.TextButtonSize,
                            FontFamily = App.DefaultFont(FontAttributes.Bold)
                        },
                        new Span(){Text = "\n" },
                        new Span()
                        {
                            Text = detail,
                            ForegroundColor = Theme.BaseColor,
                            FontSize = App.MicroTextSize,
                            FontFamily = App.DefaultFont(FontAttributes.Bold)
                        },
                    }
                };
                // Text is cleared after FormattedText is assigned, so only the spans remain.
                label.Text = null;
            }
        }

        protected void SetLabelText(string name, string text, string detail)
        {
            // Does nothing if the name is unregistered or the registered view is not a Label.
            Label label = GetView<Label>(name);
            if (label != null)
            {
                SetLabelText(label, text, detail);
            }
        }

        protected class SubSection
        {
            public StackLayout Layout;
            public string Name;
        }

        public class Section
        {
            public string Name;
            public StackLayout Layout;
            public StackLayout Header;
            public StackLayout HeaderLayout;
            public Label HeaderText;
            public StackLayout Body;
        }

        public class TextButton
        {
            public Grid Layout;
            public ExtendedLabel Label;
            public Ruler Ruler;
            public ContentView IconContainer;
        }

        /// <summary>
        /// Reuses the TextButton views; the icon setters write to whatever Label sits in
        /// IconContainer, which starts as the arrow placed by AddTextButton.
        /// </summary>
        protected class IconButton : TextButton
        {
            public string Icon { set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Only the first character picks the icon type: below 61440 it gets a
                        // tfIcon, otherwise an AwesomeIcon. The container's content is replaced
                        // only when its current type differs, so repeated sets of the same kind
                        // keep the existing view.
                        char c = value[0];
                        if (c < 61440)
                        {
                            if (!(IconContainer.Content is tfIcon))
                            {
                                var icon = new tfIcon();
                                icon.TextColor = Theme.ArrowColor;
                                icon.VerticalOptions = LayoutOptions.Center;
                                IconContainer.Content = icon;
                            }
                        }
                        else
                        {
                            if (!(IconContainer.Content is AwesomeIcon))
                            {
                                var icon = new AwesomeIcon();
                                icon.TextColor = Theme.ArrowColor;
                                icon.VerticalOptions = LayoutOptions.Center;
                                IconContainer.Content = icon;
                            }
                        }
                    }
                    ((Label)IconContainer.Content).HorizontalTextAlignment = TextAlignment.Center;
                    ((Label)IconContainer.Content).Text = value;
                } }

            public Color IconColor { set { ((Label)IconContainer.Content).TextColor = value; } }

            public bool IconVisible { set { ((Label)IconContainer.Content).IsVisible = value; } }

            public int IconSize
            {
                set
                {
                    Label label = (Label)IconContainer.Content;
                    // For a size of 20 the box becomes 21 by 21 and the glyph font 19, leaving a
                    // one-unit margin around the glyph.
                    label.WidthRequest = label.HeightRequest = value + 1;
                    label.FontSize = value - 1;
                }
            }
        }

        public TextButton AddTextButton(string name, Func<Task> action)
        {
            // Wraps a parameterless action in one that ignores the command parameter, which is
            // passed as null.
            return AddTextButton(name, obj => action(), null);
        }

        public TextButton AddTextButton(string name, Func<object, Task> action, object data = null)
        {
            return AddTextButton<object>(name, action, data);
        }

        /// <summary>
        /// Builds a two-column grid with the translated label in a star column and a 25-wide arrow
        /// icon column, then places it and a ruler below it through AddView. The name is used for
        /// the translation key only, not registered, so the returned TextButton is the only handle.
        /// </summary>
        public TextButton AddTextButton<T>(string name, Func<T, Task> action, T data = default(T))
        {
            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 3,
                Padding = new Thickness(0, 0, 0, 0),
                MinimumHeightRequest = App.ButtonHeight,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition {Width = 25 },
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = App.ButtonHeight }
                }
            };
            // In auto-height mode the fixed row becomes Auto and a zero-width third column holds a
            // BoxView of ButtonHeight. That keeps the row at least one button high while letting
            // long labels make it taller.
            if (TextButtonAutoHeight)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition {Width = 0});
                grid.RowDefinitions.Clear();
                grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto });
            }
            if (action != null)
            {
                var tapRecognizer = new TapGestureRecognizer();
                // Command<T> with CommandParameter data hands the bound value to the action on
                // each tap.
                tapRecognizer.Command = new Command<T>(async (obj) =>
                {
                    await action(obj);
                });
                tapRecognizer.CommandParameter = data;
                grid.GestureRecognizers.Add(tapRecognizer);
            }

            var label = new ExtendedLabel()
            {
                FontSize = App.TextButtonSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = this.T(pageName + ".Views." + name),
                TextColor = Theme.TextColor,
                ThemeColor = ThemeColor.TextColor,
                FontFamily = App.DefaultFont(FontAttributes.Bold),
            };

            var arrow = new tfIcon()
            {
                Text = "\uE902",
                TextColor = Theme.ArrowColor,
                VerticalOptions = LayoutOptions.Center,
            };
            var container = new ContentView
            {
                Content = arrow,
                Padding = new Thickness(0),
            };

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(container, 1, 0);
            if (TextButtonAutoHeight)
            {
                grid.Children.Add(new BoxView { HeightRequest = App.ButtonHeight }, 2, 0);
            }

            var ruler = new Ruler();

            AddView(grid, null);

            AddView(ruler, null);

            return new StackPage.TextButton() {Layout = grid, Label = label, Ruler = ruler, IconContainer = container };
        }

        /// <summary>
        /// The URL travels as the command parameter. Any exception from building the Uri or opening
        /// it is swallowed, so a malformed URL makes the tap do nothing.
        /// </summary>
        protected IconButton AddLinkButton(string name, string url)
        {
            var button = AddIconButton(name, async linkUrl =>
            {
                try
                {
                    App.OpenUrl(new Uri(linkUrl));
                }
                catch {}
                // Awaiting a completed delay gives the async lambda an await while leaving the
                // open call synchronous.
                await Task.Delay(0);
            }, url);
            button.Icon = "\uE90D";
            return button;
        }

        protected IconButton AddIconButton(string name, Func<Task> action)
        {
            return AddIconButton(name, data => action());
        }

        protected IconButton AddIconButton(string name, Func<object, Task> action, object data = null)
        {
            return AddIconButton<object>(name, action, data);
        }

        protected IconButton AddIconButton<T>(string name, Func<T, Task> action, T data = default(T))
        {
            // The TextButton returned here is used only to copy its views into a new IconButton;
            // both objects refer to the same grid, label, ruler and container.
            var button = AddTextButton<T>(name, action, data);
            return new IconButton() { Label = button.Label, Layout=button.Layout, Ruler = button.Ruler, IconContainer = button.IconContainer };
        }

        /// <summary>
        /// The translation, if one exists, becomes a placeholder and not the entry's text. Nothing
        /// is set when the key is missing. A ruler follows the entry.
        /// </summary>
        protected ExtendedEntry AddEntry(string name = null)
        {
            var entry = new ExtendedEntry();
            bool found = false;
            string text = Tr.Get(pageName + ".Views." + name, out found);
            if (found)
            {
                entry.Placeholder = text;
            }
            AddView(entry, name);
            AddRuler();
            return entry;
        }

        /// <summary>
        /// Unlike AddEntry, a found translation is used as the initial editor text, and the editor
        /// gets a fixed height of 100.
        /// </summary>
        protected ExtendedEditor AddEditor(string name)
        {
            var editor = new ExtendedEditor();
            editor.HeightRequest = 100;
            bool found = false;
            string text = Tr.Get(pageName + ".Views." + name, out found);
            if (found)
            {
                editor.Text = text;
            }
            AddView(editor, name);
            AddRuler();
            return editor;
        }

        protected ExtendedPicker AddPicker(string name)
        {
            // The picker's items come from a translation dictionary looked up with the same key
            // pattern as labels.
            var dict = Tr.GetDict(pageName + ".Views." + name);
            var picker = new ExtendedPicker(dict);
            picker.FontFamily = App.DefaultFont(FontAttributes.Bold);
            AddView(picker, name);
            AddRuler();
            return picker;
        }

        protected class SwitchInfo
        {
            public Switch Switch;
            public Label Label;
            public Grid Layout;
        }

        protected class SwitchInfo<T> : SwitchInfo where T : ExtendedSwitch
        {
            /// <summary>
            /// Hides the base field with a typed view; the getter returns null if the stored switch
            /// is not a T.
            /// </summary>
            public new T Switch
            {
                get { return base.Switch as T; }
                set { base.Switch = value; }
            }
        }

        protected SwitchInfo<ExtendedSwitch> AddSwitch(string name)
        {
            return AddSwitch<ExtendedSwitch>(name);
        }

        /// <summary>
        /// Builds a label and switch row with the same auto-height strut as text buttons when
        /// SwitchAutoHeight is set, followed by a ruler.
        /// </summary>
        protected SwitchInfo<T> AddSwitch<T>(string name) where T : ExtendedSwitch, new()
        {
            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 2,
                Padding = new Thickness(0, 5, 0, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition {Width = 60 },
                }
            };
            if (SwitchAutoHeight)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 0 });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var label = new ExtendedLabel()
            {
                Text = this.T(pageName + ".Views." + name),
                FontSize = App.TextButtonSize,
                TextColor = Theme.TextColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };
            label.ThemeColor = ThemeColor.TextColor;
            label.FontFamily = App.DefaultFont(FontAttributes.Bold);
            var swtch = new T()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            grid.Children.Add(label, 0, 0);
            grid.Children.Add(swtch, 1, 0);
            if (SwitchAutoHeight)
            {
                grid.Children.Add(new BoxView { HeightRequest = App.ButtonHeight }, 2, 0);
            }
            AddView(grid, null);
            // The switch, not its grid, is registered under the name, so GetView returns the
            // switch. Unlike AddView, an empty or whitespace name is still registered here.
            if (name != null)
            {
                viewItems[name] = swtch;
            }
            AddRuler();
            return new SwitchInfo<T>() { Switch = swtch, Label = label, Layout = grid };
        }

        public class SubmitButton
        {
            public Button Button;
            public ToolbarItem ToolbarButton;
        }

        /// <summary>
        /// The text key is "Views." + name without the page prefix used by the other builders. The
        /// button sits in a padded container followed by a 5-unit spacer and a 0.5-unit spacer.
        /// When addToolbarItem is true, a toolbar item running the same action is added too.
        /// </summary>
        protected SubmitButton AddSubmitButton<T>(string name, Func<T, Task> action, T data = default(T), bool addToolbarItem = true)
        {
            string text = this.T("Views." + name);
            var button = new Button();
            button.BackgroundColor = Theme.BaseColor;
            button.TextColor = Color.White;
            button.BorderColor = Theme.BaseColor;
            button.Text = text;
            button.FontSize = App.LargeTextSize;
            button.FontFamily = App.DefaultFont(FontAttributes.Bold);

            var container = new ContentView
            {
                Content = button,
                Padding = new Thickness(25, 5, 25, 5),
            };
            AddView(container, null);
            AddView(new Spacer(5), null);
            // The command parameter is cast back to T on each click; CommandParameter is set to
            // data just below, so both paths pass the same value.
            button.Command = new Command(async (p) =>
            {
                await action((T)p);
            });
            button.CommandParameter = data;
            if (!string.IsNullOrWhiteSpace(name))
            {
                viewItems[name] = button;
            }

            ToolbarItem toolbarButton = null;
            if (addToolbarItem)
            {
                string icon = null;
                // Only on Windows does the toolbar item get an image; elsewhere the icon is null
                // and the item shows its text.
                if (Device.OS == TargetPlatform.Windows)
                {
                    icon = "icons/ic_white_arrow.png";
                }
                toolbarButton = new ToolbarItem(
                    text,
                    icon,
                    async () =>
                    {
                        // The toolbar handler captures data directly rather than going through a
                        // command parameter.
                        await action(data);
                    },
                    priority: 0);
                ToolbarItems.Add(toolbarButton);
            }

            AddView(new Spacer(.5), null);

            return new SubmitButton() { Button = button, ToolbarButton = toolbarButton };
        }

        protected SubmitButton AddSubmitButton(string name, Func<object, Task> action, object data = null, bool addToolbarItem = true)
        {
            return AddSubmitButton<object>(name, action, data, addToolbarItem);
        }

        protected SubmitButton AddSubmitButton(string name, Func<Task> action, bool addToolbarItem = true)
        {
            // The parameterless action ignores the null data, and the call goes through the object
            // overload.
            return AddSubmitButton(name, data => action(), null, addToolbarItem);
        }
    }
}
