/*
 * Shows one highscore table as two grids: a fixed header and a list of rows. Every cell fades in
 * after the one before it. Build clears both grids, stores LevelNumber, then adds the header and
 * one row per score, so the header text and score format follow the level passed in. The arrow
 * handlers step LevelNumber and raise ChangeHighscores so the owner can rebuild the table with
 * other scores.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SuperShootEmUp.Components;

namespace SuperShootEmUp2
{
    public partial class Highscores : UserControl
    {
        /// <summary>
        /// Each brush is created once in the constructor and shared by every cell. Rows alternate
        /// between the two row backgrounds, and the yellow _selectedForeground marks the current
        /// user's rows.
        /// </summary>
        Brush _headerBackground;
        SolidColorBrush _rowBackground, _altRowBackground, _headerForeground, _rowForeground, _selectedForeground;

        /// <summary>
        /// Raised by the arrow handlers once LevelNumber has changed, so a listener can read the
        /// new value.
        /// </summary>
        public event EventHandler ChangeHighscores;

        public bool Built { get; set; }

        /// <summary>
        /// A value of -1 gives the "Score" header and zero-padded scores. Any other value gives
        /// "Frags" and plain numbers.
        /// </summary>
        public int LevelNumber { get; set; }

        public Highscores()
        {
            InitializeComponent();

            _headerBackground = Application.Current.Resources["BlackBar"] as Brush;
            _rowBackground = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
            _altRowBackground = new SolidColorBrush(Color.FromArgb(255, 90, 90, 90));
            _headerForeground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            _rowForeground = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
            _selectedForeground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 0));

            Built = false;
        }

        public void Update()
        {
            scroller.Update();
        }

        /// <summary>
        /// Keeps each cell's storyboard referenced until the next Build clears the list.
        /// </summary>
        List<Storyboard> _storyboards = new List<Storyboard>();
        /// <summary>
        /// LevelNumber must be set before AddHeader and AddRow, because both read it. Resetting
        /// _currentCell restarts the fade cascade at zero delay.
        /// </summary>
        public void Build(int levelNumber, string name, List<Highscore> scores)
        {
            LevelNumber = levelNumber;
            Header.Children.Clear();
            Header.RowDefinitions.Clear();
            Header.ColumnDefinitions.Clear();
            Items.Children.Clear();
            Items.RowDefinitions.Clear();
            Items.ColumnDefinitions.Clear();
            _storyboards.Clear();
            _currentCell = 0;

            trackName.Text = name;

            AddHeader();

            // The item grid gets its 50/star/80 columns, matching the header, only when there is
            // at least one score. An empty list leaves just the header.
            if (scores.Count > 0)
            {
                Items.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50) });
                Items.ColumnDefinitions.Add(new ColumnDefinition());
                Items.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
            }

            for (int i = 0; i < scores.Count; i++)
            {
                // Even indexes (ranks 1, 3, 5) use the lighter brush and odd ones the darker.
                AddRow(i + 1, scores[i], ((i & 1) == 0) ? _rowBackground : _altRowBackground);
            }
            Built = true;
        }

        public void AddHeader()
        {
            Header.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(24) });
            Header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50) });
            Header.ColumnDefinitions.Add(new ColumnDefinition());
            Header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });

            CreateCell(true, 0, 0, _headerBackground, new Thickness(0, 0, 0, 1), "Rank", FontWeights.Bold, _headerForeground);
            CreateCell(true, 1, 0, _headerBackground, new Thickness(1, 0, 0, 1), "Name", FontWeights.Bold, _headerForeground);
            CreateCell(true, 3, 0, _headerBackground, new Thickness(1, 0, 0, 1), (LevelNumber == -1) ? "Score" : "Frags", FontWeights.Bold, _headerForeground);
        }

        public void AddRow(int rank, Highscore score, Brush background)
        {
            SolidColorBrush useForeground = _rowForeground;
            if (score.Username == Common.Username)
            {
                useForeground = _selectedForeground;
            }
            Items.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20) });
            CreateCell(false, 0, Items.RowDefinitions.Count - 1, background, new Thickness(0, 0, 0, 0), rank.ToString(), FontWeights.Normal, useForeground);
            CreateCell(false, 1, Items.RowDefinitions.Count - 1, background, new Thickness(1, 0, 0, 0), score.Username, FontWeights.Normal, useForeground);
            // With LevelNumber -1, a score of 1234 is shown as 001234.
            CreateCell(false, 3, Items.RowDefinitions.Count - 1, background, new Thickness(1, 0, 0, 0), (LevelNumber == -1) ? score.Score.ToString().PadLeft(6, '0') : score.Score.ToString(), FontWeights.Normal, useForeground);
        }

        /// <summary>
        /// Counts the cells made since the last Build, across the header and the rows, and sets
        /// each cell's fade delay.
        /// </summary>
        int _currentCell = 0;
        public void CreateCell(bool header, int x, int y, Brush background, Thickness borderThickness, string content, FontWeight weight, Brush foreground)
        {
            Border border = new Border();

            TextBlock text = new TextBlock
            {
                Text = content,
                TextAlignment = TextAlignment.Center,
                FontFamily = new FontFamily("Arial"),
                FontSize = 14,
                FontWeight = weight,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Foreground = foreground,
                Opacity = 0,
                Margin = new Thickness(4, 0, 4, 0),
            };

            // Column 1 holds the name, so it is left aligned while the other cells stay centred.
            if (x == 1)
            {
                text.TextAlignment = TextAlignment.Left;
            }

            border.Opacity = 0;
            border.BorderThickness = borderThickness;
            border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            border.Background = background;
            border.HorizontalAlignment = HorizontalAlignment.Stretch;
            border.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            Grid.SetColumn(border, x);
            Grid.SetRow(border, y);

            Grid.SetColumn(text, x);
            Grid.SetRow(text, y);

            if (header)
            {
                Header.Children.Add(border);
                Header.Children.Add(text);
            }
            else
            {
                Items.Children.Add(border);
                Items.Children.Add(text);
            }

            // Backgrounds fade in only to 0.4 opacity, while text reaches full opacity.
            DoubleAnimation backgroundAnimation = new DoubleAnimation { From = 0, To = 0.4 };
            Storyboard.SetTarget(backgroundAnimation, border);
            Storyboard.SetTargetProperty(backgroundAnimation, new PropertyPath("(UIElement.Opacity)"));

            DoubleAnimation textAnimation = new DoubleAnimation { From = 0, To = 1 };
            Storyboard.SetTarget(textAnimation, text);
            Storyboard.SetTargetProperty(textAnimation, new PropertyPath("(UIElement.Opacity)"));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(backgroundAnimation);
            storyboard.Children.Add(textAnimation);
            // Each cell starts 50 ms after the previous one. The three header cells begin at 0, 50
            // and 100 ms, and the first row's rank cell begins at 150 ms.
            storyboard.BeginTime = TimeSpan.FromMilliseconds(_currentCell * 50);
            _storyboards.Add(storyboard);
            storyboard.Begin();
            _currentCell += 1;
        }

        void HighscoresControlLeft_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // At -2 the handler returns without raising the event. From 0 a click gives -1 and
            // from -1 it gives -2. Anything lower is pulled back to -2.
            if (LevelNumber == -2)
            {
                return;
            }
            LevelNumber -= 1;

            if (LevelNumber < -2)
            {
                LevelNumber = -2;
            }

            ChangeHighscores(this, EventArgs.Empty);
        }

        void HighscoresControlRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // At -1 the handler does nothing. Any result of -1 or higher becomes -1, so from -2,
            // or from a level such as 3, this arrow jumps straight to -1.
            if (LevelNumber == -1)
            {
                return;
            }
            LevelNumber += 1;

            if (LevelNumber >= -1)
            {
                LevelNumber = -1;
            }

            ChangeHighscores(this, EventArgs.Empty);
        }

        void HighscoresControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Both hover handlers cast the sender to a Polygon. Entering paints it yellow and
            // leaving restores white.
            Polygon polygon = (Polygon)sender;
            polygon.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 255, 0));
        }

        void HighscoresControl_MouseLeave(object sender, MouseEventArgs e)
        {
            Polygon polygon = (Polygon)sender;
            polygon.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }
    }
}
