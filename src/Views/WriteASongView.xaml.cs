/*
 * Builds song lyrics on a canvas at runtime. Palette buttons carry a section type in their Tag and
 * are dragged onto WritingCanvas, where AddStyledSongModule builds a bordered block with a header
 * row, a panel of line rows from CreateLineRow, and an Add Line button. Sections and single lines
 * can be locked behind a password entered through PromptPassword, and arrange mode lets whole
 * sections be dragged into a new order. Saving, loading and exporting walk the visual tree by
 * fixed child positions (Border, StackPanel, header DockPanel, lines StackPanel, row StackPanel,
 * Grid of TextBoxes), so the order in which the blocks are built must stay as it is. Versions are
 * XML files in a per-user application-data folder, and ideas are lines appended to a text file
 * next to them.
 */
using Microsoft.VisualBasic;
using System.Diagnostics;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Documents;
using System.Threading.Tasks; 


namespace ValviTec.Views
{
    public partial class WriteASongView : UserControl
    {
        /// <summary>
        /// Guards against starting a second drag: DoDragDrop runs a nested message loop, so
        /// mouse-move events can reach StartDragFromButton again while a drag is still in progress.
        /// </summary>
        private bool _isDragging = false;
        /// <summary>
        /// Window-relative press position (GetPosition(null)), compared with later mouse positions
        /// in the same coordinate space to measure how far the pointer has moved.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Toggled only by Arrange_Click; the section drag handlers check it first and do nothing
        /// while it is false.
        /// </summary>
        private bool _isArrangeMode = false;
        /// <summary>
        /// The section being moved in arrange mode. Section_MouseMove sets it, Section_DragOver
        /// reads it to find its index, and a completed Section_Drop clears it.
        /// </summary>
        private Border? _draggedSection = null;
        /// <summary>
        /// Target index in WritingCanvas.Children for the section being moved; -1 means there is no
        /// target yet, or the pointer is over the dragged section itself.
        /// </summary>
        private int _dragInsertIndex = -1;

        public WriteASongView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Records the press position that StartDragFromButton measures drag distance from; without
        /// it the threshold check would compare against a stale or default point.
        /// </summary>
        private void ModuleButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Shared by the seven per-type mouse-move handlers. The drag payload is the button's Tag
        /// string, which WritingCanvas_Drop later passes to AddStyledSongModule as the section
        /// type.
        /// </summary>
        private void StartDragFromButton(object sender, MouseEventArgs e)
        {
            if (_isDragging)
                return;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(null);
                // A drag starts only once the pointer has moved past the system drag threshold on
                // either axis, measured from _dragStartPoint, which ModuleButton_PreviewMouseDown
                // sets when the button is pressed.
                if (
                    Math.Abs(position.X - _dragStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(position.Y - _dragStartPoint.Y) < SystemParameters.MinimumVerticalDragDistance
                )
                {
                    return;
                }

                // A sender that is not a Button, or a Button whose Tag is not a string, starts no
                // drag even after passing the distance threshold.
                Button? btn = sender as Button;
                if (btn != null && btn.Tag is string moduleType)
                {
                    // The flag is set before the blocking DoDragDrop call and reset in finally, so
                    // an exception thrown during the drag still lets later drags start.
                    _isDragging = true;
                    try
                    {
                        // DoDragDrop returns only after the drop or a cancel. The Copy effect
                        // matches the only effect that WritingCanvas_DragOver offers.
                        DragDrop.DoDragDrop(btn, moduleType, DragDropEffects.Copy);
                    }
                    finally
                    {
                        _isDragging = false;
                    }
                }
            }
        }

        /// <summary>
        /// This handler and the six after it only forward to StartDragFromButton; the section type
        /// comes from the sender's Tag, not from which handler ran.
        /// </summary>
        private void Verse_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            StartDragFromButton(sender, e);
        }

        private void Hook_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            StartDragFromButton(sender, e);
        }

        private void Chorus_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            StartDragFromButton(sender, e);
        }

        private void Bridge_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            StartDragFromButton(sender, e);
        }

        private void PreChorus_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            StartDragFromButton(sender, e);
        }

        private void Outro_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            StartDragFromButton(sender, e);
        }

        private void Instrumental_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            StartDragFromButton(sender, e);
        }

        /// <summary>
        /// Only string payloads get the Copy effect. A payload that is not a string, such as the
        /// Border that Section_MouseMove drags, gets None, so the canvas shows a no-drop cursor for
        /// it.
        /// </summary>
        private void WritingCanvas_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.StringFormat)
                ? DragDropEffects.Copy
                : DragDropEffects.None;
            e.Handled = true;
        }

        private void WritingCanvas_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                // The as-cast plus the empty check means only a non-empty string creates a block.
                // Any such string is accepted, including names missing from the defaultLines table
                // in AddStyledSongModule.
                string? moduleType = e.Data.GetData(DataFormats.StringFormat) as string;
                if (!string.IsNullOrEmpty(moduleType))
                {
                    AddStyledSongModule(moduleType);
                }
            }
        }

        /// <summary>
        /// Builds one section block and appends it as the last child of WritingCanvas. The lock
        /// state lives in local variables captured by this block's click lambdas, so each block
        /// keeps its own password and flag. The headerRow, linesPanel, addLineButton child order
        /// set here is the order that save, load and export read back.
        /// </summary>
        private void AddStyledSongModule(string moduleType)
        {
            // Starting line counts per section type. Lookup is case-sensitive, and any type not
            // listed gets 3 rows: "Verse" gives 4 rows, "Coda" or "verse" gives 3.
            Dictionary<string, int> defaultLines = new Dictionary<string, int>
            {
                { "Verse", 4 },
                { "Hook", 2 },
                { "Chorus", 4 },
                { "Bridge", 2 },
                { "PreChorus", 2 },
                { "Outro", 2 },
                { "Instrumental", 1 }, 
            };

            // The Border is what other code treats as a section: Arrange_Click, SaveVersion_Click
            // and Export_Click each look for Border children of WritingCanvas.
            Border block = new Border
            {
                Background = Brushes.White,
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Margin = new Thickness(10),
                Padding = new Thickness(15),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Colors.Gray,
                    Direction = 270,
                    ShadowDepth = 3,
                    Opacity = 0.3,
                    BlurRadius = 10,
                },
            };

            StackPanel stackPanel = new StackPanel
            {
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            // headerText must be the first child of this row, because SaveVersion_Click and
            // Export_Click read headerRow.Children[0] as the section title.
            DockPanel headerRow = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };

            TextBlock headerText = new TextBlock
            {
                Text = moduleType,
                FontWeight = FontWeights.SemiBold,
                FontSize = 18,
                Foreground = Brushes.DarkSlateBlue,
                VerticalAlignment = VerticalAlignment.Center,
            };
            DockPanel.SetDock(headerText, Dock.Left);

            // Disabled and dimmed while the section is locked, and its click handler also checks
            // isLocked before removing the block.
            Button removeButton = new Button
            {
                Content = "✖",
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                Foreground = Brushes.DarkRed,
                Cursor = Cursors.Hand,
                FontSize = 16,
                Width = 30,
                Height = 30,
                HorizontalAlignment = HorizontalAlignment.Right,
                ToolTip = "Remove this section",
            };
            Button lockSectionButton = new Button
            {
                Content = "🔓",
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                Foreground = Brushes.DarkSlateBlue,
                Cursor = Cursors.Hand,
                FontSize = 16,
                Width = 30,
                Height = 30,
                HorizontalAlignment = HorizontalAlignment.Right,
                ToolTip = "Lock this section",
            };

            
            // Captured by the lock and remove lambdas below, so the password and flag live as long
            // as this block's handlers. They are not part of the visual tree, so SaveVersion_Click
            // does not record them and a loaded section starts unlocked.
            string? sectionPassword = null;
            bool isLocked = false;

            lockSectionButton.Click += (s, e) =>
            {
                if (!isLocked)
                {
                    // Cancelling the InputBox returns an empty string, which the IsNullOrEmpty
                    // check treats like no password, so the section stays unlocked.
                    string? newPass = PromptPassword("Lock Section", "Enter password to lock this section:");
                    if (!string.IsNullOrEmpty(newPass))
                    {
                        sectionPassword = newPass;
                        isLocked = true;
                        removeButton.IsEnabled = false;
                        removeButton.Opacity = 0.3;
                        lockSectionButton.Content = "🔒";
                        lockSectionButton.ToolTip = "Unlock this section";
                    }
                }
                else
                {
                    string? inputPass = PromptPassword("Unlock Section", "Enter password to unlock this section:");
                    // Ordinal string equality with the stored password. A cancelled prompt yields
                    // an empty string, which never matches the non-empty password set at lock
                    // time, so it shows the warning.
                    if (inputPass == sectionPassword)
                    {
                        isLocked = false;
                        sectionPassword = null;
                        removeButton.IsEnabled = true;
                        removeButton.Opacity = 1.0;
                        lockSectionButton.Content = "🔓";
                        lockSectionButton.ToolTip = "Lock this section";
                    }
                    else
                    {
                        MessageBox.Show("Incorrect password!", "Access Denied", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            };

            // Checks isLocked as well as relying on the disabled button, so a locked block is
            // never removed by this handler.
            removeButton.Click += (s, e) =>
            {
                if (!isLocked)
                    WritingCanvas.Children.Remove(block);
            };

            // Right-docked children stack inward from the right edge in the order added, so
            // lockSectionButton sits at the far right. removeButton, added last, takes the space
            // left by DockPanel's default LastChildFill; being 30 wide and right-aligned, it
            // appears just left of the lock button.
            DockPanel.SetDock(removeButton, Dock.Right);
            DockPanel.SetDock(lockSectionButton, Dock.Right);
            headerRow.Children.Add(headerText);
            headerRow.Children.Add(lockSectionButton);
            headerRow.Children.Add(removeButton);
            // The header row becomes child 0 of stackPanel, the position SaveVersion_Click and
            // Export_Click check for a DockPanel.
            stackPanel.Children.Add(headerRow);

            // linesPanel becomes child 1 of stackPanel. ShowVersion_Click and Export_Click read
            // Children[1] as the lines panel, so nothing may be inserted between the header and
            // this panel.
            StackPanel linesPanel = new StackPanel
            {
                Margin = new Thickness(0, 0, 0, 10),
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            // Uses ContainsKey and then the indexer, so a type absent from the table falls back to
            // 3 instead of throwing.
            int lines = defaultLines.ContainsKey(moduleType)
                ? defaultLines[moduleType]
                : 3;
            // Each row comes from CreateLineRow, so every starting row has eight word boxes and
            // its own lock button.
            for (int i = 0; i < lines; i++)
            {
                linesPanel.Children.Add(CreateLineRow());
            }

            stackPanel.Children.Add(linesPanel);

            
            Button addLineButton = new Button
            {
                Content = "Add Line",
                Background = new SolidColorBrush(Color.FromArgb(25, 0, 0, 0)),
                BorderBrush = Brushes.Transparent,
                Foreground = Brushes.DarkSlateGray,
                FontSize = 14,
                Padding = new Thickness(6, 2, 6, 2),
                Cursor = Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Left,
                ToolTip = "Add a new line",
            };

            // Hover doubles the black overlay's alpha from 25 to 50, roughly 10% to 20% opacity.
            // Leaving restores the base value used at construction.
            addLineButton.MouseEnter += (s, e) =>
            {
                addLineButton.Background = new SolidColorBrush(Color.FromArgb(50, 0, 0, 0));
            };
            addLineButton.MouseLeave += (s, e) =>
            {
                addLineButton.Background = new SolidColorBrush(Color.FromArgb(25, 0, 0, 0));
            };

            // The lambda captures this block's linesPanel, so each Add Line button appends only to
            // its own section.
            addLineButton.Click += (s, e) =>
            {
                linesPanel.Children.Add(CreateLineRow());
            };

            // addLineButton ends up as child 2 of stackPanel. SaveVersion_Click walks every child
            // but only treats StackPanels as line panels, so this Button and the header DockPanel
            // are skipped.
            stackPanel.Children.Add(addLineButton);
            block.Child = stackPanel;

            WritingCanvas.Children.Add(block);
        }

        /// <summary>
        /// Returns a horizontal row whose child 0 is a Grid of eight TextBoxes and child 1 is the
        /// line's lock button; save, load and export all read Children[0] as that Grid. A line's
        /// lock state is stored on the TextBoxes themselves, in IsEnabled and Tag, and the first
        /// box is read as the state of the whole line.
        /// </summary>
        private StackPanel CreateLineRow()
        {
            StackPanel lineRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };

            
            Grid wordGrid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };

            // Eight equal star-sized columns, one word per box. Loading keeps at most this many
            // words per line because ShowVersion_Click fills boxes up to Math.Min of box count and
            // word count.
            int columns = 8; 
            for (int i = 0; i < columns; i++)
            {
                wordGrid.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                );
            }

            
            for (int i = 0; i < columns; i++)
            {
                TextBox wordBox = new TextBox
                {
                    Height = 36,
                    MaxLength = 12,
                    Margin = new Thickness(5, 4, 5, 4),
                    Padding = new Thickness(6),
                    FontSize = 14,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Background = Brushes.White,
                    BorderBrush = Brushes.LightGray,
                    BorderThickness = new Thickness(1),
                };

                // The focus handlers only swap the border colour between a highlight and the
                // default LightGray used at construction.
                wordBox.GotFocus += (s, e) =>
                {
                    wordBox.BorderBrush = Brushes.DodgerBlue;
                };

                wordBox.LostFocus += (s, e) =>
                {
                    wordBox.BorderBrush = Brushes.LightGray;
                };

                Grid.SetColumn(wordBox, i);
                wordGrid.Children.Add(wordBox);
            }

            
            Button lockButton = new Button
            {
                Content = "🔓",
                Width = 32,
                Height = 36,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                FontSize = 14,
                Cursor = Cursors.Hand,
                ToolTip = "Lock this line",
                VerticalAlignment = VerticalAlignment.Center,
            };

            // Reads the line's state from its first TextBox. A grid with no children, or whose
            // first child is not a TextBox, makes the click do nothing.
            lockButton.Click += (s, e) =>
            {
                if (wordGrid.Children.Count == 0 || wordGrid.Children[0] is not TextBox tb)
                    return;

                // An enabled first box means the line is unlocked, because locking disables every
                // box in the grid together.
                if (tb.IsEnabled)
                {
                    string? password = PromptPassword("Lock Line", "Enter password to lock:");
                    if (!string.IsNullOrEmpty(password))
                    {
                        // Each box gets the same password in its Tag, while unlocking compares
                        // only against the first box's Tag, so all boxes must be set together for
                        // the two branches to agree.
                        foreach (var child in wordGrid.Children)
                        {
                            if (child is TextBox wb)
                            {
                                wb.IsEnabled = false;
                                wb.Tag = password;
                            }
                        }
                        lockButton.Content = "🔒";
                        lockButton.ToolTip = "Unlock this line";
                    }
                }
                else
                {
                    string? input = PromptPassword("Unlock Line", "Enter password to unlock:");
                    // A cancelled prompt returns an empty string, which differs from the non-empty
                    // password stored at lock time, so the warning is shown and the boxes stay
                    // disabled.
                    string? correct = tb.Tag as string;
                    if (input == correct)
                    {
                        foreach (var child in wordGrid.Children)
                        {
                            if (child is TextBox wb)
                            {
                                wb.IsEnabled = true;
                                // Clearing Tag alongside re-enabling returns each box to the state
                                // CreateLineRow gave it, ready for a new password.
                                wb.Tag = null;
                            }
                        }
                        lockButton.Content = "🔓";
                        lockButton.ToolTip = "Lock this line";
                    }
                    else
                    {
                        MessageBox.Show(
                            "Incorrect password!",
                            "Access Denied",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning
                        );
                    }
                }
            };

            lineRow.Children.Add(wordGrid);
            lineRow.Children.Add(lockButton);

            
            // A horizontal StackPanel measures its children with unlimited width, so the star
            // columns would shrink to their content. Giving wordGrid an explicit width makes the
            // eight columns share the real space: a 500-wide row with a 32-wide button gives 500 -
            // 52 = 448.
            lineRow.SizeChanged += (s, e) =>
            {
                double buttonWidth = lockButton.ActualWidth + 20; 
                // Math.Max keeps the width at zero or above when the row is narrower than the
                // button plus its 20-unit allowance, such as 40 - 52, which would otherwise be
                // negative.
                wordGrid.Width = Math.Max(0, lineRow.ActualWidth - buttonWidth);
            };

            return lineRow;
        }

        /// <summary>
        /// Wraps the Visual Basic InputBox with an empty default. Cancelling returns an empty
        /// string, which the lock handlers treat as no password given.
        /// </summary>
        private string PromptPassword(string title, string message)
        {
            return Microsoft.VisualBasic.Interaction.InputBox(message, title, "");
        }

        /// <summary>
        /// Toggles arrange mode and updates the button's look, then attaches or detaches the
        /// section drag handlers on every Border currently in WritingCanvas. The Content is
        /// replaced with a new TextBlock on each toggle.
        /// </summary>
        private void Arrange_Click(object sender, RoutedEventArgs e)
        {
            _isArrangeMode = !_isArrangeMode;
            Arrange.Background = _isArrangeMode ? Brushes.LightGoldenrodYellow : Brushes.White;
            Arrange.Content = new TextBlock
            {
                Text = _isArrangeMode ? "Arranging..." : "Arrange",
            };
            Arrange.ToolTip = _isArrangeMode
                ? "Click to stop arranging"
                : "Arrange: Define song order";

            foreach (UIElement child in WritingCanvas.Children)
            {
                if (child is Border section)
                {
                    if (_isArrangeMode)
                    {
                        // Handlers are added when entering the mode and removed when leaving it,
                        // so each section holds one subscription per handler as long as the
                        // toggles alternate.
                        section.MouseMove += Section_MouseMove;
                        section.AllowDrop = true;
                        section.Drop += Section_Drop;
                        section.DragOver += Section_DragOver;
                        section.Cursor = Cursors.SizeAll;
                    }
                    else
                    {
                        section.MouseMove -= Section_MouseMove;
                        section.Drop -= Section_Drop;
                        section.DragOver -= Section_DragOver;
                        section.Cursor = Cursors.Arrow;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike StartDragFromButton, there is no distance threshold: any mouse move with the left
        /// button down over a section starts a move drag.
        /// </summary>
        private void Section_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isArrangeMode)
                return;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (sender is Border section)
                {
                    // DoDragDrop blocks until the drop ends. _draggedSection is cleared only by a
                    // completed Section_Drop, so after a cancelled drag it keeps the old section
                    // until the next drag replaces it. The insert index starts empty for each drag, so
                    // a target left over from a cancelled drag is never used.
                    _draggedSection = section;
                    _dragInsertIndex = -1;
                    // The payload is the Border itself, and the reordering relies on
                    // _draggedSection rather than on reading that payload back.
                    DragDrop.DoDragDrop(section, section, DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// Attached to each section, so sender is the section under the pointer. Only sections that
        /// had the handler attached by Arrange_Click report positions.
        /// </summary>
        private void Section_DragOver(object sender, DragEventArgs e)
        {
            if (!_isArrangeMode)
                return;
            if (_draggedSection == null || sender is not Border targetSection)
                return;

            // The drop position is the index of the section under the pointer. When the pointer is
            // back over the dragged section itself, the index is cleared, so a drop there leaves the
            // section in place.
            int targetIndex = WritingCanvas.Children.IndexOf(targetSection);
            int draggedIndex = WritingCanvas.Children.IndexOf(_draggedSection);

            if (draggedIndex != targetIndex)
            {
                _dragInsertIndex = targetIndex;
            }
            else
            {
                _dragInsertIndex = -1;
            }

            // Move is offered even when the index was cleared; Section_Drop then sees -1 and
            // leaves the order unchanged.
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        private void Section_Drop(object sender, DragEventArgs e)
        {
            // A negative insert index means no other section is the target, and the drop is
            // ignored.
            if (!_isArrangeMode || _draggedSection == null || _dragInsertIndex < 0)
                return;

            // Removing first shifts later indices down by one. With A, B, C, D, dragging A (index
            // 0) onto C (index 2) gives B, C, D and then B, C, A, D, so A lands after C. Dragging
            // D (3) onto B (1) gives A, D, B, C. The target index never exceeds the new count, so
            // Insert stays in range.
            WritingCanvas.Children.Remove(_draggedSection);
            WritingCanvas.Children.Insert(_dragInsertIndex, _draggedSection);
            _dragInsertIndex = -1;
            _draggedSection = null;
        }

        /// <summary>
        /// Resolves the per-user roaming application-data folder for saved versions and creates it
        /// on demand. CreateDirectory also creates missing parent folders.
        /// </summary>
        private string GetVersionDirectory()
        {
            string baseFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ValviTec",
                "SongVersions"
            );
            if (!Directory.Exists(baseFolder))
                Directory.CreateDirectory(baseFolder);
            return baseFolder;
        }

        private void SaveVersion_Click(object sender, RoutedEventArgs e)
        {
            // The suggested name is the current time to the minute in yyyyMMdd_HHmm form. Two
            // saves in the same minute with the default name write to the same file.
            string versionName = Microsoft.VisualBasic.Interaction.InputBox(
                "Enter version name:",
                "Save Version",
                $"Version_{DateTime.Now:yyyyMMdd_HHmm}"
            );

            // A cancelled InputBox returns an empty string, so cancelling ends here with the same
            // message as a blank name.
            if (string.IsNullOrWhiteSpace(versionName))
            {
                MessageBox.Show("Version name is required.");
                return;
            }

            SongVersion version = new SongVersion { Name = versionName };

            // Walks the canvas in display order, so sections are saved in their arranged order.
            foreach (object child in WritingCanvas.Children)
            {
                if (child is not Border section || section.Child is not StackPanel stack)
                    continue;
                // The section title is the header's first child; a block without that shape is
                // skipped rather than saved with a missing type.
                if (
                    stack.Children.Count < 1
                    || stack.Children[0] is not DockPanel headerRow
                    || headerRow.Children[0] is not TextBlock moduleTitle
                )
                    continue;

                SongSection songSection = new SongSection { Type = moduleTitle.Text };

                
                // Every child of the block is visited, but only StackPanels hold lines: the header
                // is a DockPanel and Add Line is a Button.
                foreach (object sectionChildObj in stack.Children)
                {
                    
                    if (sectionChildObj is StackPanel linesPanel)
                    {
                        foreach (object lineRowObj in linesPanel.Children)
                        {
                            if (
                                lineRowObj is StackPanel lineRow
                                && lineRow.Children.Count > 0
                                && lineRow.Children[0] is Grid wordGrid
                            )
                            {
                                // Each line keeps all eight box texts, empty strings and untrimmed
                                // text included, so word positions come back unchanged on load.
                                List<string> lineWords = new List<string>();
                                foreach (object wordBoxObj in wordGrid.Children)
                                {
                                    if (wordBoxObj is TextBox wordBox)
                                    {
                                        lineWords.Add(wordBox.Text);
                                    }
                                }
                                songSection.Lines.Add(lineWords);
                            }
                        }
                    }
                }

                version.Sections.Add(songSection);
            }

            
            // The version name becomes the file name as entered, with the extension added.
            string filePath = Path.Combine(GetVersionDirectory(), $"{versionName}.xml");
            try
            {
                // FileMode.Create replaces any existing file of the same name, so saving under an
                // existing name overwrites that version.
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SongVersion));
                    serializer.Serialize(fs, version);
                }
                MessageBox.Show(
                    "Version saved successfully!",
                    "Saved",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to save version: " + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

        /// <summary>
        /// Root object written by XmlSerializer, which needs the public parameterless constructor
        /// and public settable properties. The constructor creates Sections so SaveVersion_Click
        /// can add to it at once.
        /// </summary>
        [Serializable]
        public class SongVersion
        {
            public string Name { get; set; }
            public List<SongSection> Sections { get; set; }

            public SongVersion()
            {
                Sections = new List<SongSection>();
            }
        }

        /// <summary>
        /// Type holds the header title text, which ShowVersion_Click passes back to
        /// AddStyledSongModule to rebuild the block and pick its starting row count.
        /// </summary>
        [Serializable]
        public class SongSection
        {
            public string Type { get; set; }
            /// <summary>
            /// One inner list per line row, each holding that row's word-box texts in column order.
            /// </summary>
            public List<List<string>> Lines { get; set; } 

            public SongSection()
            {
                Lines = new List<List<string>>();
            }
        }


        /// <summary>
        /// Lists the saved version names and, when the dialog returns true, deserializes the chosen
        /// file and rebuilds the canvas. Each section is recreated through AddStyledSongModule, and
        /// its default rows are then replaced with rows filled from the saved words.
        /// </summary>
        private void ShowVersion_Click(object sender, RoutedEventArgs e)
        {
            string folder = GetVersionDirectory();
            // Only files ending in .xml count as versions; the names shown have the extension
            // removed and it is added back below to rebuild the path.
            string[] versionFiles = Directory.GetFiles(folder, "*.xml");

            if (versionFiles.Length == 0)
            {
                MessageBox.Show("No versions found.");
                return;
            }

            List<string> names = new List<string>();
            foreach (string file in versionFiles)
            {
                names.Add(Path.GetFileNameWithoutExtension(file));
            }

            SelectVersionDialog dlg = new SelectVersionDialog(names);
            if (dlg.ShowDialog() == true)
            {
                string selectedVersion = dlg.SelectedVersion;
                string versionFilePath = Path.Combine(folder, $"{selectedVersion}.xml");

                try
                {
                    SongVersion? loadedVersion;
                    using (FileStream fs = new FileStream(versionFilePath, FileMode.Open))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SongVersion));
                        loadedVersion = serializer.Deserialize(fs) as SongVersion;
                    }
                    if (loadedVersion != null)
                    {
                        // The canvas is cleared only after deserialization succeeds and gives a
                        // non-null object, so a failed load leaves the current work in place.
                        WritingCanvas.Children.Clear();
                        foreach (SongSection section in loadedVersion.Sections)
                        {
                            // AddStyledSongModule appends, so the new block is the last child,
                            // which the check below reads. Blocks are rebuilt unlocked, as no lock
                            // state was saved.
                            AddStyledSongModule(section.Type);
                            if (
                                WritingCanvas.Children[WritingCanvas.Children.Count - 1]
                                    is Border moduleBlock
                                && moduleBlock.Child is StackPanel stackPanel
                                && stackPanel.Children.Count > 1
                                && stackPanel.Children[1] is StackPanel linesPanel
                            )
                            {
                                // Drops the default rows for this type. A section saved with no
                                // lines loads with an empty lines panel.
                                linesPanel.Children.Clear();

                                
                                foreach (List<string> lineWords in section.Lines)
                                {
                                    StackPanel currentLineRow = CreateLineRow();
                                    if (
                                        currentLineRow.Children.Count > 0
                                        && currentLineRow.Children[0] is Grid wordGrid
                                    )
                                    {
                                        // Fills up to the smaller of the box count and the saved
                                        // word count: a saved list of three words fills the first
                                        // three boxes and leaves the other five empty.
                                        for (
                                            int i = 0;
                                            i < Math.Min(wordGrid.Children.Count, lineWords.Count);
                                            i++
                                        )
                                        {
                                            if (wordGrid.Children[i] is TextBox wordBox)
                                            {
                                                wordBox.Text = lineWords[i];
                                            }
                                        }
                                    }
                                    linesPanel.Children.Add(currentLineRow);
                                }
                            }
                        }

                        MessageBox.Show(
                            $"Version \"{loadedVersion.Name}\" loaded.",
                            "Loaded"
                        );
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        "Failed to load version: " + ex.Message,
                        "Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                }
            }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Text file (*.txt)|*.txt",
                FileName = "MySong.txt",
                DefaultExt = ".txt",
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    using (var writer = new StreamWriter(saveFileDialog.FileName))
                    {
                        foreach (var child in WritingCanvas.Children)
                        {
                            if (
                                child is Border section
                                && section.Child is StackPanel blockPanel
                            )
                            {
                                // Header
                                if (
                                    blockPanel.Children.Count > 1
                                    && blockPanel.Children[0] is DockPanel header
                                    && header.Children.Count > 0
                                    && header.Children[0] is TextBlock titleText
                                )
                                {
                                    // Reached only for blocks that have at least two children and
                                    // a TextBlock first in the header; other blocks produce no
                                    // output at all, not even a blank line.
                                    writer.WriteLine($"=== {titleText.Text} ===");

                                    // Get all line rows
                                    if (blockPanel.Children[1] is StackPanel linesPanel)
                                    {
                                        foreach (var row in linesPanel.Children)
                                        {
                                            if (
                                                row is StackPanel lineRow
                                                && lineRow.Children.Count > 0
                                                && lineRow.Children[0] is Grid wordGrid
                                            )
                                            {
                                                // Collect words fromTextBoxes
                                                List<string> wordsInLine = new List<string>();
                                                foreach (var boxChild in wordGrid.Children)
                                                {
                                                    if (boxChild is TextBox box)
                                                    {
                                                        // Trimming here together with the whitespace filter
                                                        // below means blank or space-only boxes add no extra
                                                        // separators to the line.
                                                        wordsInLine.Add(box.Text.Trim());
                                                    }
                                                }

                                                // Write the line as space-separated words
                                                writer.WriteLine(
                                                    string.Join(
                                                        " ",
                                                        wordsInLine.Where(w =>
                                                            !string.IsNullOrWhiteSpace(w)
                                                        )
                                                    )
                                                );
                                            }
                                        }
                                    }

                                    writer.WriteLine(); // Empty line after section
                                }
                            }
                        }
                    }

                    MessageBox.Show(
                        "Exported successfully!",
                        "Success",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        $"Failed to export: {ex.Message}",
                        "Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                }
            }
        }

        /// <summary>
        /// Counts the saved .xml files, asks for confirmation showing that count, then deletes them
        /// one by one. An exception stops the loop, so files before the failing one stay deleted.
        /// </summary>
        private void DeleteAllVersions_Click(object sender, RoutedEventArgs e)
        {
            

            string folder = GetVersionDirectory();
            if (!Directory.Exists(folder))
            {
                MessageBox.Show("No version folder found.");
                return;
            }

            string[] versionFiles = Directory.GetFiles(folder, "*.xml");
            if (versionFiles.Length == 0)
            {
                MessageBox.Show("No saved versions to delete.");
                return;
            }

            // The count shown is taken before the confirmation, so it is the number of files the
            // loop will try to delete.
            var confirm = MessageBox.Show(
                $"Are you sure you want to delete all {versionFiles.Length} saved version(s)?",
                "Confirm Delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning
            );

            if (confirm == MessageBoxResult.Yes)
            {
                try
                {
                    foreach (string file in versionFiles)
                    {
                        File.Delete(file);
                    }
                    MessageBox.Show(
                        "All saved versions deleted successfully.",
                        "Deleted",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        "Failed to delete versions: " + ex.Message,
                        "Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                }
            }
        }

        /// <summary>
        /// Ideas go in a single text file in a separate per-user folder, which is created on
        /// demand.
        /// </summary>
        private string GetIdeasFilePath()
        {
            string folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ValviTec",
                "SongIdeas"
            );
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return Path.Combine(folder, "ideas.txt");
        }

        private void SaveIdea_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled InputBox returns an empty string, so cancelling ends in the empty-idea
            // warning below.
            string ideaText = Microsoft.VisualBasic.Interaction.InputBox(
                "Write your song idea:",
                "Save Song Idea",
                ""
            );
            if (string.IsNullOrWhiteSpace(ideaText))
            {
                MessageBox.Show(
                    "Idea cannot be empty.",
                    "Warning",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning
                );
                return;
            }

            try
            {
                string path = GetIdeasFilePath();
                // AppendAllText creates the file when it is missing, and the added newline keeps
                // each idea on its own line for ShowIdeas_Click.
                File.AppendAllText(path, ideaText + Environment.NewLine);
                MessageBox.Show(
                    "Idea saved!",
                    "Success",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to save idea: " + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

        private void ShowIdeas_Click(object sender, RoutedEventArgs e)
        {
            string path = GetIdeasFilePath();
            if (!File.Exists(path))
            {
                MessageBox.Show("No ideas saved yet.");
                return;
            }

            // Each line of the file is one idea; they are shown separated by a blank line.
            string[] ideas = File.ReadAllLines(path);
            if (ideas.Length == 0)
            {
                MessageBox.Show("No ideas found.");
                return;
            }

            MessageBox.Show(
                string.Join(Environment.NewLine + Environment.NewLine, ideas),
                "All Song Ideas",
                MessageBoxButton.OK,
                MessageBoxImage.Information
            );
        }

        /// <summary>
        /// Shows a modal thank-you message, waits six seconds after it is closed, then opens a web
        /// address through the shell. Because of await, the UI thread stays responsive during the
        /// wait.
        /// </summary>
        private async void Donate_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Thank you for your kind heart! 🫶\n" +
                "Hume aapke paise nahi chahiye.\n" +
                "Bas ek chhoti si request hai — please visit karein:\n\n" +
                "👉 https://notes.example/\n\n" +
                "Yeh website programming notes, tutorials, aur resources se bhari hui hai — especially BSc IT/CS students ke liye.\n" +
                "Aap isse apne doston ke saath zaroor share karein — shayad kisi ki help ho jaaye. 🙌",
                "Thank You!",
                MessageBoxButton.OK,
                MessageBoxImage.Information
            );
            // Task.Delay continues on the UI thread, so Process.Start runs there. UseShellExecute
            // lets the system open the address with its default handler.
            await Task.Delay(6000);

            // Redirect
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://notes.example/",
                UseShellExecute = true
            });
        }
    }
}
