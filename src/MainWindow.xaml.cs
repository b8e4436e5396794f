/*
 * Drives the launcher's main window. It binds a main view model using the MahApps dialog
 * coordinator and keeps the status text scrolled to its end. It also runs background music whose
 * on/off and continuous-play choices are read from and written back through VallaLiaHelper. When a
 * track ends with continuous play on, a random mp3 from the music directory is chosen, or the
 * bundled track if none is found. A chat box answers typed keywords with two lines of canned
 * dialogue, and a counter kept across key presses unlocks one special reply.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using VallaLia.Helpers;
using VallaLia.ViewModel;

namespace VallaLia;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : MetroWindow
{
    /// <summary>
    /// Counts "spam" entries since the last reset; only the "humbug" case in OnKeyDownHandler reads
    /// and clears it.
    /// </summary>
    private int _spamCount;

    public MainWindow()
    {
        InitializeComponent();
        // This is subscribed before the view model is assigned, so status text that arrives later
        // also scrolls the box to its newest line.
        LauncherStatusText.TextChanged += (s, e) => ScrollToEnd();
        DataContext = new MainViewModel(DialogCoordinator.Instance);

        // Any failure in media setup is logged and swallowed, so the window still opens, just
        // without music.
        try
        {
            MediaPlayer.Source = new Uri("Resources/Music/stones2.mp3", UriKind.Relative);
            // Volume ranges from 0 to 1, so 0.05 is five percent of full volume.
            MediaPlayer.Volume = 0.05;
            // Subscribed whether or not music is disabled; OnMediaEnded itself returns early
            // unless continuous play is on.
            MediaPlayer.MediaEnded += OnMediaEnded;
            if (!VallaLiaHelper.IsMusicDisabled())
            {
                MediaPlayer.Play();
                DisableMusicCheckbox.IsChecked = false;
            }
            else
            {
                DisableMusicCheckbox.IsChecked = true;
            }

            ContinuousMusic.IsChecked = VallaLiaHelper.IsMusicContinuous();
        }
        catch (Exception exception)
        {
            LogHelper.LogError(exception.Message);
        }
    }

    public void ScrollToEnd()
    {
        LauncherStatusText.ScrollToEnd();
    }

    /// <summary>
    /// Runs when a track finishes; without continuous play it returns at once and the player stays
    /// stopped after that track.
    /// </summary>
    private void OnMediaEnded(object sender, EventArgs e)
    {
        if (!VallaLiaHelper.IsMusicContinuous())
        {
            return;
        }

        // Uses the bundled relative track when the directory is missing or holds no mp3 files, so
        // the random pick below always has at least one file to index.
        if (Directory.Exists(VallaLiaHelper.GetMusicDir()) &&
            Directory.GetFiles(VallaLiaHelper.GetMusicDir(), "*.mp3").Length > 0)
        {
            // Random.Next(n) returns 0 to n-1, so with three files it picks index 0, 1 or 2; the
            // folder is listed a second time here to get the paths.
            var random = new Random();
            var musicFiles = Directory.GetFiles(VallaLiaHelper.GetMusicDir(), "*.mp3");
            MediaPlayer.Source = new Uri(musicFiles[random.Next(musicFiles.Length)], UriKind.Absolute);
        }
        else
        {
            MediaPlayer.Source = new Uri("Resources/Music/stones2.mp3", UriKind.Relative);
        }

        // Position is reset before Play so the new or repeated track starts from its beginning.
        MediaPlayer.Position = TimeSpan.Zero;
        MediaPlayer.Play();
    }

    /// <summary>
    /// Stops playback, stores music as disabled and greys out the continuous-play option, which
    /// only matters while music is playing.
    /// </summary>
    private void DisableMusicCheckbox_Checked(object sender, RoutedEventArgs e)
    {
        try
        {
            MediaPlayer.Position = TimeSpan.Zero;
            MediaPlayer.Stop();
            VallaLiaHelper.UpdateDisableMusic(true);
            ContinuousMusic.IsEnabled = false;
        }
        catch (Exception exception)
        {
            LogHelper.LogError(exception.Message);
        }
    }

    /// <summary>
    /// The reverse of the checked handler: it restarts the current source from the start, stores
    /// music as enabled and re-enables the continuous option.
    /// </summary>
    private void DisableMusicCheckbox_OnUnchecked(object sender, RoutedEventArgs e)
    {
        try
        {
            MediaPlayer.Position = TimeSpan.Zero;
            MediaPlayer.Play();
            VallaLiaHelper.UpdateDisableMusic(false);
            ContinuousMusic.IsEnabled = true;
        }
        catch (Exception exception)
        {
            LogHelper.LogError(exception.Message);
        }
    }

    private void Next_Click(object sender, RoutedEventArgs e)
    {
        // Seeks to the largest time span rather than choosing a track here; choosing the next
        // track is left to OnMediaEnded.
        MediaPlayer.Position = TimeSpan.MaxValue;
    }

    private void ContinuousMusic_Checked(object sender, RoutedEventArgs e)
    {
        VallaLiaHelper.UpdateContinuousMusic(true);
    }

    private void ContinuousMusic_Unchecked(object sender, RoutedEventArgs e)
    {
        VallaLiaHelper.UpdateContinuousMusic(false);
    }

    private void About_Click(object sender, RoutedEventArgs e)
    {
        // Owner ties the modal About window to this one, and ShowDialog blocks until that window
        // is closed.
        new AboutWindow { Owner = this }.ShowDialog();
    }

    private void ReleaseNotes_Click(object sender, RoutedEventArgs e)
    {
        // No-op
    }

    private void ShowAdvanced_Click(object sender, RoutedEventArgs e)
    {
        // No-op
    }


    /// <summary>
    /// Only the Return key submits; other keys reach the chat box unchanged.
    /// </summary>
    private void OnKeyDownHandler(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            // Input is lower-cased and trimmed, so " HELP " matches "help". Matching is exact, so
            // "gather" falls through to the default reply while "gath" matches.
            switch (ChatBox.Text.ToLower().Trim())
            {
                case "name":
                    IoloTopLine.Content = "Iolo's the only name I remember having.";
                    IoloBottomLine.Content = "(He pronounces his name 'Yo-low.')";
                    break;
                case "help":
                    IoloTopLine.Content = "If you want me to gather all our gold together so you can carry it,";
                    IoloBottomLine.Content = "just say so. Or I could split it up evenly, if you prefer.";
                    break;
                // Or-patterns list alternative keywords that share one reply.
                case "gath" or "pool":
                    IoloTopLine.Content = "Iolo gathers up everyone's gold and hands it to you.";
                    IoloBottomLine.Content = string.Empty;
                    break;
                case "spli" or "shar":
                    IoloTopLine.Content = "Iolo splits the gold evenly among everyone.";
                    IoloBottomLine.Content = string.Empty;
                    break;
                case "hut" or "home" or "smit" or "clue":
                    IoloTopLine.Content = "My hut is in the Deep Forest, south of Yew.";
                    IoloBottomLine.Content = "My horse Smith lives there.";
                    break;
                case "job":
                    IoloTopLine.Content = "I've been a crossbow maker for so long, I've gotten weary of it.";
                    IoloBottomLine.Content =
                        "Hopefully, now that my apprentice has taken over the shop, I'll be able to spend more time as a bard.";
                    break;
                case "app" or "shop" or "cros":
                    IoloTopLine.Content = "My shop still sells the finest crossbows in the land.";
                    IoloBottomLine.Content =
                        "I've done a lot over the years to refine the design, and I trained my apprentice well.";
                    break;
                case "bard":
                    IoloTopLine.Content = "Yes, it's always been a hobby of mine.";
                    IoloBottomLine.Content = "Have you heard the piece 'Stones' that I composed some years ago?";
                    break;
                case "no":
                    IoloTopLine.Content = "Oh, you should get my wife Gwenno to teach it to you some time.";
                    IoloBottomLine.Content = "";
                    break;
                case "yes":
                    IoloTopLine.Content = "It's one of my favorites.";
                    IoloBottomLine.Content = "";
                    break;
                case "wife" or "gwen":
                    IoloTopLine.Content = "She's had more time to develop her musical talents than I all these years.";
                    IoloBottomLine.Content =
                        "But after this quest I hope to join her in Minoc and enter the artisan's guild.";
                    break;
                case "ques":
                    IoloTopLine.Content =
                        "There always seems to be a quest when you come to visit us, doesn't there?";
                    IoloBottomLine.Content = "Some time you should just drop by for tea.";
                    break;
                case "tea":
                    IoloTopLine.Content = "All right, make it Frasier's Folly, then.";
                    IoloBottomLine.Content = "";
                    break;
                case "fras" or "foll":
                    IoloTopLine.Content = "A drink worthy enough to greet an old friend.";
                    IoloBottomLine.Content = "";
                    break;
                case "mino":
                    IoloTopLine.Content = "Not as big as Britain, but it's a peaceful town.";
                    IoloBottomLine.Content = "";
                    break;
                case "arti" or "guil" or "musi":
                    IoloTopLine.Content = "Though there is still need for the instruments of war,";
                    IoloBottomLine.Content = "as I grow in years I would now take up those of peace.";
                    break;
                case "brit":
                    IoloTopLine.Content = "You know. Where Mr. Nose hangs out.";
                    IoloBottomLine.Content = "";
                    break;
                case "mr" or "nose" or "nibs":
                    IoloTopLine.Content = "Remember, he doesn't like people to call him that..";
                    IoloBottomLine.Content = "";
                    break;
                case "join":
                    IoloTopLine.Content = "I've been with you since we saved";
                    IoloBottomLine.Content = "you from those gargoyles, haven't I?";
                    break;
                case "garg":
                    IoloTopLine.Content = "They're pretty ugly looking, if you ask me..";
                    IoloBottomLine.Content = "";
                    break;
                case "leav":
                    IoloTopLine.Content = "His nibs, the king, told me I should stay with you constantly.";
                    IoloBottomLine.Content =
                        "I'll make an exception when you have to relieve yourself, of course.";
                    break;
                case "stor":
                    IoloTopLine.Content = "My favorite one is about the time";
                    IoloBottomLine.Content = " I had to wake Dupre up for a tournament..";
                    break;
                case "bye":
                    IoloTopLine.Content = "I've still got to tell you that story about Dupre sometime..";
                    IoloBottomLine.Content = "";
                    break;
                case "spam":
                    IoloTopLine.Content = "Ask Shamino about that.";
                    IoloBottomLine.Content = "";
                    // Each "spam" entry adds one, and the count persists across entries until the
                    // "humbug" reply resets it.
                    _spamCount += 1;

                    break;
                case "other":
                    IoloTopLine.Content = "Ask Shamino about that.";
                    IoloBottomLine.Content = "";
                    break;
                case "humbug":
                    // The count must be above three, so a fourth "spam" unlocks this reply; the
                    // counter then drops back to zero and has to be rebuilt.
                    if (_spamCount > 3)
                    {
                        IoloTopLine.Content = "You dirty, stinkin', good for nothing cheater!";
                        IoloBottomLine.Content = "";
                        _spamCount = 0;
                    }
                    else
                    {
                        IoloTopLine.Content = "Hmm, I'm not sure about that..";
                        IoloBottomLine.Content = "";
                    }

                    break;
                // Anything unmatched, including empty input, gets the same puzzled reply as a
                // low-count "humbug".
                default:
                    IoloTopLine.Content = "Hmm, I'm not sure about that..";
                    IoloBottomLine.Content = "";
                    break;
            }

            // Clears the box so the next keyword is typed fresh.
            ChatBox.Text = string.Empty;
            // Focus is restored through a queued Input-priority call rather than directly, so it
            // runs after the current key event has been handled.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                ChatBox.Focus();
                Keyboard.Focus(ChatBox);
            }));
        }
    }
}
