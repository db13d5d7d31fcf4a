/*
 * Finds music mods in a Mods folder beside the executable, lists them, and copies a chosen mod's
 * sound, song-name texture and preview files over the game's own. The constructor fixes the app
 * and mod paths, LoadConfig reads Configuration.ini for the game folder (asking through a file
 * dialog if that fails) and offers a first-run backup of the game's current files as one more mod
 * folder, and then ScanAllMods fills allMods. The sound and texture paths start as suffixes and
 * are prefixed with gamePath once by ResolveGamePaths. Click handlers cast the button's Tag to int
 * and use it as an index into allMods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using IniParser;
using IniParser.Model;
using Microsoft.Win32;
using D0_MusicManager.Properties;

namespace D0_MusicManager
{
    /// <summary>
    /// One scanned mod folder; hasTexture and hasPreviews tell InstallMod which optional files to
    /// copy.
    /// </summary>
    public class MusicModEntry
    {
        public string Name { get; set; } = "";

        public string Author { get; set; } = "By Unknown";

        public string Path { get; set; } = "";

        public BitmapImage Cover { get; set; } = new BitmapImage();

        public List<string> SongNames { get; set; } = new List<string>();

        /// <summary>
        /// Replaced by a numbered list only when the folder has a music_mod.ini.
        /// </summary>
        public string SongNameText { get; set; } = "No Songlist available.";

        /// <summary>
        /// Equals the entry's position in allMods, because only entries that are added take a
        /// number.
        /// </summary>
        public int modIndex { get; set; }

        public bool hasTexture { get; set; }

        public bool hasPreviews { get; set; }
    }

    public partial class MainWindow : Window
    {
        //Base Stuff
        private string gamePath = "";
        /// <summary>
        /// Folder of the running assembly; the Mods folder and the backup cover are found relative
        /// to it.
        /// </summary>
        private string appPath = "";
        private string modPath = "";
        /// <summary>
        /// Starts as a suffix; the constructor prepends modPath, so the backup lives inside Mods
        /// and is scanned like any other mod.
        /// </summary>
        private string backupPath = "\\D0_Backup";
        /// <summary>
        /// Relative to the game folder until ResolveGamePaths prefixes gamePath.
        /// </summary>
        private string soundFilePath = "\\data\\SOUND\\CRI_DATA\\ADX_SONG";
        private string textureFilePath = "\\data\\flash\\data_jp\\common\\bgm";

        private ObservableCollection<MusicModEntry> allMods = new ObservableCollection<MusicModEntry>();

        /// <summary>
        /// Next modIndex to hand out; incremented only when a mod is added.
        /// </summary>
        private int currentScanIndex = 0;

        /// <summary>
        /// LoadConfig can reach ResolveGamePaths twice in one run; without this flag gamePath would
        /// be prefixed a second time.
        /// </summary>
        private bool pathsResolved = false;

        public MainWindow()
        {
            InitializeComponent();
            appPath = Path.GetDirectoryName(
                 System.Reflection.Assembly.GetExecutingAssembly().Location);
            modPath = appPath + "\\Mods\\";
            // Must be set before LoadConfig, since MakeBackup writes into backupPath.
            backupPath = modPath + backupPath;
            TestLabel.Content = appPath;

            // LoadConfig runs first so a backup made on first run already exists when the scan
            // looks through Mods.
            LoadConfig();
            ScanAllMods();
        }

        private void ResolveGamePaths()
        {
            if (pathsResolved)
                return;
            // Example: gamePath "C:\Game" turns the suffix into
            // "C:\Game\data\SOUND\CRI_DATA\ADX_SONG".
            soundFilePath = gamePath + soundFilePath;
            textureFilePath = gamePath + textureFilePath;
            pathsResolved = true;
        }

        private void LoadConfig()
        {
            var parser = new FileIniDataParser();
            try
            {
                // The relative name resolves against the current working directory, not appPath.
                IniData data = parser.ReadFile("Configuration.ini", Encoding.GetEncoding("utf-8"));
                gamePath = data["Config"]["gamePath"];
                TestLabel2.Content = gamePath;
                // Any value other than exactly "false" counts as a first run.
                if (data["Config"]["firstTime"] != "false")
                {
                    // Paths must be complete before MakeBackup, which copies from them.
                    ResolveGamePaths();
                    MakeBackup();
                    data["Config"]["firstTime"] = "false";
                    parser.WriteFile("Configuration.ini", data);
                }
            }
            catch
            {
                // Any exception in the block above lands here, including one thrown during the
                // first-run steps.
                MessageBox.Show("Could not load configuration. Please set your game path.");
                // If the dialog is cancelled nothing is written, so the window opens without a game
                // path and the next start asks again.
                if (!SetGamePath())
                    return;
                ResolveGamePaths();
                MakeBackup();
                // Re-reads the file SetGamePath just wrote; firstTime is already "false" there and
                // is written again.
                IniData data = parser.ReadFile("Configuration.ini", Encoding.GetEncoding("utf-8"));
                gamePath = data["Config"]["gamePath"];
                data["Config"]["firstTime"] = "false";
                parser.WriteFile("Configuration.ini", data);
            }

            // Covers runs that skip the first-run branch; otherwise the flag makes it a no-op.
            ResolveGamePaths();

            Console.WriteLine("Sound Path: " + soundFilePath + "\nTexture Path: " + textureFilePath);
        }

        private bool SetGamePath()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Only that executable can be picked; gamePath becomes the folder holding it.
            openFileDialog.Filter = "D0 Executable (InitialD0_DX11_Nu.exe)|InitialD0_DX11_Nu.exe";
            if (openFileDialog.ShowDialog() == true)
            {
                gamePath = Path.GetDirectoryName(openFileDialog.FileName);
                TestLabel.Content = gamePath;
                var parser = new FileIniDataParser();
                // A fresh IniData replaces the whole file, so only the Config section survives.
                IniData data = new IniData();
                data["Config"]["gamePath"] = gamePath;
                data["Config"]["firstTime"] = "false";
                parser.WriteFile("Configuration.ini", data, Encoding.GetEncoding("utf-8"));
                return true;
            }
            return false;
        }

        private void ScanAllMods()
        {
            // A missing folder is created and the list is left without an ItemsSource for this
            // run.
            if (!Directory.Exists(modPath))
            {
                MessageBox.Show("Mod folder does not exist. Creating a new empty one. \nPlease refer to the readme on how to install mods. ");
                Directory.CreateDirectory(modPath);
                return;
            }

            // Only immediate subfolders are scanned; their order sets the modIndex values.
            foreach (string dir in Directory.GetDirectories(modPath))
            {
                ScanMod(dir);
            }

            MusicModList.ItemsSource = allMods;
        }

        /// <summary>
        /// Reads optional metadata from the folder; the entry is kept only if AVEX.awb is present.
        /// </summary>
        private void ScanMod(string modFolder)
        {
            MusicModEntry modEntry = new MusicModEntry();

            string inipath = modFolder + "\\music_mod.ini";

            string awbPath = modFolder + "\\AVEX.awb";
            string texPath = modFolder + "\\bgmtex.pac";
            string previewPath = modFolder + "\\ADX_SELECT.awb";
            string coverPath = modFolder + "\\music_cover.png";

            bool containsMusic = false;

            //If we find the ini, we scan it.
            if (File.Exists(inipath))
            {
                var parser = new FileIniDataParser();
                IniData iniData = parser.ReadFile(inipath, Encoding.GetEncoding("utf-8"));
                // Falls back to the folder name when the ini gives no name.
                modEntry.Name = iniData["MusicMod"]["Name"];
                if (string.IsNullOrEmpty(modEntry.Name))
                    modEntry.Name = new DirectoryInfo(modFolder).Name;
                modEntry.Author = "By " + iniData["MusicMod"]["Author"];
                // Always reads Song0 to Song17, so the list has 18 entries even when keys are
                // missing.
                for (int i = 0; i < 18; i++)
                {
                    modEntry.SongNames.Add(iniData["MusicMod"]["Song" + i]);
                }

                string songlistText = "Songlist: \n";
                for (int i = 0; i < modEntry.SongNames.Count; i++)
                {
                    // Display numbers are shifted by one: Song0 is shown as "Song 1".
                    songlistText += "Song " + (i + 1) + ": ";
                    songlistText += modEntry.SongNames[i] + "\n";
                }
                modEntry.SongNameText = songlistText;

                Console.Write(songlistText);
            }
            else
            {
                modEntry.Name = new DirectoryInfo(modFolder).Name;
            }
            if (File.Exists(awbPath))
            {
                containsMusic = true;
                // Path is set only here, so every listed mod has a non-empty Path.
                modEntry.Path = modFolder;
            }

            if (File.Exists(texPath))
            {
                modEntry.hasTexture = true;
            }

            if (File.Exists(previewPath))
            {
                modEntry.hasPreviews = true;
            }

            if (File.Exists(coverPath))
            {
                modEntry.Cover = new BitmapImage(new Uri(coverPath));
            }
            else
            {
                // Relative resource used when the folder has no music_cover.png.
                modEntry.Cover = new BitmapImage(new Uri("Resources/no_cover.png", UriKind.RelativeOrAbsolute));
            }
            // Example: folders A (with AVEX.awb), B (without) and C (with) give A index 0 and C
            // index 1, matching their positions in allMods.
            if (containsMusic)
            {
                modEntry.modIndex = currentScanIndex;
                currentScanIndex++;
                allMods.Add(modEntry);
                Console.Write("Found mod " + modEntry.modIndex + ": " + modEntry.Name + "\nAuthor: " + modEntry.Author + "\nHas previews: " + modEntry.hasPreviews + "\nHas Songname Texture: " + modEntry.hasTexture + "\n");
            }
        }

        /// <summary>
        /// Runs only while the backup folder is absent; copies whatever the game currently has into
        /// a mod folder with its own ini, so it can be installed back later.
        /// </summary>
        private void MakeBackup()
        {
            if (!Directory.Exists(backupPath))
            {
                var messageBoxResult = MessageBox.Show("This is your first time running the manager \nDo you want to backup the original OST?" +
    "\nThis will add it as a mod, so you can switch back at any time :)" +
    "\n\nIf you already installed a mod, it will backup the mod instead so it's recommended to skip it.",
    "Make A Backup?",
    System.Windows.MessageBoxButton.YesNo);

                switch (messageBoxResult)
                {
                    case MessageBoxResult.Yes:
                        // The folder and ini are written before copying; a failed copy removes the
                        // folder again.
                        Directory.CreateDirectory(backupPath);
                        var parser = new FileIniDataParser();
                        IniData data = new IniData();
                        data["MusicMod"]["Name"] = "Initial D Zero: Original Soundtrack (Backup)";
                        data["MusicMod"]["Author"] = "Sega";
                        parser.WriteFile(backupPath + "\\music_mod.ini", data, Encoding.GetEncoding("utf-8"));

                        // Same file names that ScanMod checks and InstallMod copies, so a complete
                        // backup is listed with texture and previews.
                        string file_AWB = "\\AVEX.awb";
                        string file_ACB = "\\AVEX.acb";
                        string file_TEX = "\\bgmtex.pac";
                        string file_Star_AWB = "\\ADX_SELECT.awb";
                        string file_Star_ACB = "\\ADX_SELECT.acb";
                        // The cover comes from the app's Resources folder, not the game.
                        string file_Cover = appPath + "\\Resources\\backup_cover.png";

                        // Copies go in order; one failing stops the rest.
                        try
                        {
                            //Sound AWB
                            File.Copy(soundFilePath + file_AWB, backupPath + file_AWB, true);
                            File.Copy(soundFilePath + file_ACB, backupPath + file_ACB, true);

                            //Song Name Texture
                            File.Copy(textureFilePath + file_TEX, backupPath + file_TEX, true);

                            //Star Select Preview Sound
                            File.Copy(soundFilePath + file_Star_ACB, backupPath + file_Star_ACB, true);
                            File.Copy(soundFilePath + file_Star_AWB, backupPath + file_Star_AWB, true);

                            //Their cover
                            File.Copy(file_Cover, backupPath + "\\music_cover.png", true);
                        }
                        catch (Exception ex)
                        {
                            // Recursive delete removes the ini and any partly copied files, so an
                            // incomplete backup is not scanned as a mod.
                            Directory.Delete(backupPath, true);
                            MessageBox.Show("Could not make the backup. \n" + ex.Message);
                        }
                        break;
                    case MessageBoxResult.No:
                        MessageBox.Show("Skipping backup.");
                        break;
                }
            }
        }

        #region Installing&Songlist
        /// <summary>
        /// Shows the first mod's cover in the test image, if any mod was found.
        /// </summary>
        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            if (allMods.Count > 0)
                TestImage.Source = allMods[0].Cover;
        }

        /// <summary>
        /// modIndex is used directly as an index into allMods; the dialog shows that mod's song
        /// list text.
        /// </summary>
        public async void ShowSonglist(int modIndex)
        {
            //Instantiate the dialog contents
            var message = new TextBlock()
            {
                Text = allMods[modIndex].SongNameText,
                Margin = new Thickness(20)
            };
            await MaterialDesignThemes.Wpf.DialogHost.Show(message);
        }

        public async void InstallStatus(bool Installed)
        {
            if (Installed)
            {
                //Instantiate the dialog contents
                var message = new TextBlock()
                {
                    Text = "Mod installed!",
                    Margin = new Thickness(20)
                };
                await MaterialDesignThemes.Wpf.DialogHost.Show(message);
            }
            else
            {
                //Instantiate the dialog contents
                var message = new TextBlock()
                {
                    Text = "Mod failed to install!",
                    Margin = new Thickness(20)
                };
                await MaterialDesignThemes.Wpf.DialogHost.Show(message);
            }
        }

        /// <summary>
        /// The Tag cast throws if the button's Tag is not a boxed int.
        /// </summary>
        private void ShowSonglist(object sender, RoutedEventArgs e)
        {
            int modIndex = (int)((Button)sender).Tag;
            this.ShowSonglist(modIndex);
        }

        /// <summary>
        /// Copies overwrite the game's files. AVEX.acb is required as well as AVEX.awb; if it is
        /// missing, the copy throws after AVEX.awb has already been replaced, and the failure
        /// dialog is shown.
        /// </summary>
        private void InstallMod(object sender, RoutedEventArgs e)
        {
            //Retrieve the ID.
            int modIndex = (int)((Button)sender).Tag;
            var mod = allMods[modIndex];

            string musicPath = mod.Path;

            string file_AWB = "\\AVEX.awb";
            string file_ACB = "\\AVEX.acb";
            string file_TEX = "\\bgmtex.pac";
            string file_Star_AWB = "\\ADX_SELECT.awb";
            string file_Star_ACB = "\\ADX_SELECT.acb";

            try
            {
                //Sound AWB
                File.Copy(musicPath + file_AWB, soundFilePath + file_AWB, true);
                File.Copy(musicPath + file_ACB, soundFilePath + file_ACB, true);
                //Song Name Texture
                if (mod.hasTexture)
                    File.Copy(musicPath + file_TEX, textureFilePath + file_TEX, true);
                //Star Select Preview ADX
                if (mod.hasPreviews)
                {
                    File.Copy(musicPath + file_Star_ACB, soundFilePath + file_Star_ACB, true);
                    File.Copy(musicPath + file_Star_AWB, soundFilePath + file_Star_AWB, true);
                }

                InstallStatus(true);

            }
            catch (Exception ex)
            {
                // Only a missing directory is logged; every failure shows the same dialog.
                if (ex is DirectoryNotFoundException)
                    Console.WriteLine("Directory not found: " + ex.Message);
                InstallStatus(false);
            }
        }
        #endregion Installing&Songlist

    }
}
