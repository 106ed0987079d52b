/*
 * Backs a window that installs a bundled save pack into the launcher's save directory and lets the
 * user build named profiles, which are ordered lists of save files, and copy a profile into the
 * game's save directory. On construction it unpacks the bundled archive when no pack is installed
 * or the installed one is older, then loads profiles from a JSON file and fills the source lists.
 * The source browser has two levels: LeftSource picks a top-level pack folder, RightSource an
 * optional subfolder, and SourceItems lists the files there. Profiles hold paths relative to the
 * launcher save directory, and ApplyProfile turns each into a readable file name using ".name"
 * files found in the pack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace MGSILauncher
{
    public partial class SavesWindow : Window
    {
        /// <summary>
        /// Set only when an existing pack was moved to a backup before extracting, so the
        /// constructor can tell the user a backup was kept; a first install leaves it false.
        /// </summary>
        private bool UpdatedSavePack;

        // Save version
        public static int SavePackVersion = 2;

        // Constant strings
        public const string CREATE_NEW_PROFILE = "Create New";

        // Variable declarations
        private App GetApp { get; }
        /// <summary>
        /// Null when the window is opened without a main window, in which case profile list
        /// refreshes there are skipped.
        /// </summary>
        private MainWindow GetConfigWindow { get; }
        private StatusMessage Status { get; set; }

        /// <summary>
        /// Maps each profile name to its ordered list of relative save paths; this is the object
        /// serialised to ProfilePath.
        /// </summary>
        public Dictionary<string, ExtendedObservableCollection<string>> Profiles { get; set; }
        /// <summary>
        /// Mirrors the keys of Profiles for the profile combo box and must be kept in step with it
        /// on add and delete.
        /// </summary>
        public ExtendedObservableCollection<string> ProfileNameItems { get; set; }
        public string ProfileName { get; set; }

        /// <summary>
        /// Points at the same collection object as Profiles[ProfileName], so edits made through the
        /// list change the profile that Save writes out.
        /// </summary>
        public ExtendedObservableCollection<string> ProfileItems { get; set; }

        public string LeftSource { get; set; }
        public string RightSource { get; set; }
        /// <summary>
        /// LeftSourceItems holds the top-level pack folders, RightSourceItems the subfolders of the
        /// chosen one, and SourceItems the files of the deepest chosen folder.
        /// </summary>
        public ExtendedObservableCollection<string> LeftSourceItems { get; set; }
        public ExtendedObservableCollection<string> RightSourceItems { get; set; }
        public ExtendedObservableCollection<string> SourceItems { get; set; }

        /// <summary>
        /// True when at least one row is selected in the corresponding list box.
        /// </summary>
        public bool IsSourceItemSelected { get { return listSource.SelectedIndex != -1; } }
        public bool IsProfileItemSelected { get { return listProfile.SelectedIndex != -1; } }

        /// <summary>
        /// Static so that the static Load can find the file without a window instance.
        /// </summary>
        public static string ProfilePath { get { return Path.Combine(MGSIConfig.ConfigDir, "MGSILauncher_SaveProfiles.json"); } }

        // Constructor
        public SavesWindow(App app, MainWindow configWindow=null)
        {
            // Initialise window
            InitializeComponent();

            // Set global variables/UI items
            GetApp = app;
            // The property has no setter, so it can only be assigned here in the constructor.
            if (configWindow != null) { GetConfigWindow = configWindow; }

            Status = new StatusMessage(txtMessage, imgMessageIcon);

            LeftSourceItems = new ExtendedObservableCollection<string>();
            RightSourceItems = new ExtendedObservableCollection<string>();
            SourceItems = new ExtendedObservableCollection<string>();
            // Load returns null when the profile file does not exist, and a single empty "Default
            // Profile" is created in that case.
            Profiles = Load();
            if (Profiles == null) { Profiles = new Dictionary<string, ExtendedObservableCollection<string>> { { "Default Profile", new ExtendedObservableCollection<string>() } }; }
            ProfileNameItems = new ExtendedObservableCollection<string>(Profiles.Keys);
            // The first profile starts out selected; this throws if a stored profile file holds no
            // entries.
            ProfileName = ProfileNameItems.First();

            // Load saves from launcher directory
            if (BuildLauncherSavesDir()) { Status.Message("Built the Available Saves collection from provided save pack successfully.", StatusMessage.MessageType.INFORMATION); }
            // Must run after the pack is built, because it enumerates the launcher save
            // directory's folders.
            PopulateLeftSource();

            // The XAML bindings read the collections from this window itself.
            // The window raises no change notifications, so it is bound once they are all set.
            DataContext = this;

            // The notice is shown only after an existing pack was backed up and replaced, not on a
            // first install.
            if (UpdatedSavePack)
            {
                MessageBox.Show("An updated save pack has been installed.\n\nIf you customised the pack previously, a backup has been kept in the launcher's data directory.",
                                "Save pack updated",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
            }

            // Sets the button states once at startup; afterwards the selection change handler
            // keeps them current.
            UpdateMiddleButtons();

        }

        // Public methods
        public void Show(string profileName)
        {
            // Selecting the profile in the combo box before showing lets the selection handler
            // load that profile's items; an unknown name leaves the current selection as it is.
            if (ProfileNameItems != null && ProfileNameItems.Contains(profileName)) { cmbProfile.SelectedItem = profileName; }
            Show();
        }

        /// <summary>
        /// Same as Show(string), but blocks until the window closes.
        /// </summary>
        public void ShowDialog(string profileName)
        {
            if (ProfileNameItems != null && ProfileNameItems.Contains(profileName)) { cmbProfile.SelectedItem = profileName; }
            ShowDialog();
        }

        // Private methods
        private bool BuildLauncherSavesDir()
        {
            // Returns true when a pack was extracted and false when the installed one is current
            // or no backup slot is free.
            bool updatedPack = false;
            string backupPath = "";
            string resourceName = "MGSILauncherSaves.tar.gz";

            if (Directory.Exists(GameFiles.LauncherSaveDir))
            {
                // Check if there's a newer version available
                string ver = Path.Combine(GameFiles.LauncherSaveDir, "version");
                // A missing version file skips this check, so the pack is replaced; an unparsable
                // one leaves prevver at 0, which also leads to replacement.
                if (File.Exists(ver))
                {
                    int prevver;
                    int.TryParse(File.ReadAllText(ver), out prevver);
                    if (prevver >= SavePackVersion) { return false; }
                }

                // Tries backup names with suffixes 1 to 49 and takes the first one not in use, so
                // an existing pack is moved aside, never overwritten.
                for (int i=1; i<50; i++)
                {
                    backupPath = GameFiles.LauncherSaveDir + "-Backup" + i;
                    if (!Directory.Exists(backupPath))
                    {
                        Directory.Move(GameFiles.LauncherSaveDir, backupPath);
                        updatedPack = true;
                        break;
                    }
                }
                if (!updatedPack)
                {
                    MessageBox.Show("The maximum number of save pack backups has been reached. Not updating.",
                                    "Too many backups",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                    return false;
                }
            }

            // Reached on first install or after the old directory was moved away, so the
            // extraction goes into an empty directory.
            Directory.CreateDirectory(GameFiles.LauncherSaveDir);

            string tmpSaveTGZ = Path.Combine(MGSIConfig.ConfigDir, resourceName);
            // The bundled archive is copied to the config directory first because extraction reads
            // it from a file path.
            GameFiles.CopyResource(resourceName, tmpSaveTGZ, true);
            ExtractTGZ(tmpSaveTGZ, GameFiles.LauncherSaveDir);
            UpdatedSavePack = updatedPack;

            return true;
        }

        private void PopulateLeftSource()
        {
            // Rebuilds the list of top-level pack folders from disk each time it is called.
            LeftSourceItems.Execute(new Action<IList<string>>(a =>
            {
                a.Clear();
                foreach (string dir in Directory.EnumerateDirectories(GameFiles.LauncherSaveDir))
                {
                    a.Add(new DirectoryInfo(dir).Name);
                }
            }));

            // Keeps the current left choice if that folder still exists, otherwise falls back to
            // the first folder, or null when there are none.
            if (!LeftSourceItems.Contains(LeftSource)) { LeftSource = LeftSourceItems.FirstOrDefault(); }
            listSource.UnselectAll();
        }

        /// <summary>
        /// Returns the names listed, one per line, in a ".sort" file that sits beside the folder
        /// (for "Saves\A" it reads "Saves\A.sort"), keeping only entries that currently exist as a
        /// file or a folder, depending on type; with no sort file it returns an empty list.
        /// </summary>
        private List<string> GetFileOrder(string path, string type)
        {
            string sortfile = path + ".sort";
            if (!File.Exists(sortfile)) { return new List<string>(); }

            List<string> entries = new List<string>();

            using (StreamReader reader = new StreamReader(sortfile))
            {
                string entry;
                while ((entry = reader.ReadLine()) != null)
                {
                    if ((type == "file") && File.Exists(Path.Combine(path, entry))) { entries.Add(entry); }
                    if ((type == "dir")  && Directory.Exists(Path.Combine(path, entry))) { entries.Add(entry); }
                }
            }

            return entries;
        }

        /// <summary>
        /// Runs when the left choice changes: it lists subfolders with those named in the sort file
        /// first, in its order, followed by the rest in enumeration order.
        /// </summary>
        private void PopulateRightSource(object sender, SelectionChangedEventArgs e)
        {
            string SourceDir = Path.Combine(GameFiles.LauncherSaveDir, LeftSource);
            List<string> fileOrder = GetFileOrder(SourceDir, "dir");

            RightSourceItems.Execute(new Action<IList<string>>(a =>
            {
                a.Clear();
                foreach (string item in fileOrder) { a.Add(item); }
                foreach (string dir in Directory.EnumerateDirectories(SourceDir))
                {
                    string dirname = new DirectoryInfo(dir).Name;
                    if (!fileOrder.Contains(dirname)) { a.Add(dirname); }
                }
            }));

            cmbSourceRight.IsEnabled = true;
            // With no subfolders the right combo box is disabled and RightSource is cleared, so
            // the file list and RelativeSavePath use the left folder directly.
            if (RightSourceItems.Count == 0)
            {
                cmbSourceRight.IsEnabled = false;
                RightSource = null;
            } else if (!RightSourceItems.Contains(RightSource)) {
                RightSource = RightSourceItems.First();
                cmbSourceRight.SelectedIndex = 0;
            }

            // The file list depends on the right choice just made, so it is rebuilt last.
            PopulateSourceList();
            listSource.UnselectAll();
        }

        private void PopulateSourceList(object sender, SelectionChangedEventArgs e) { PopulateSourceList(); }
        /// <summary>
        /// Lists files from LeftSource, or LeftSource\RightSource when a subfolder is chosen, with
        /// sort-file entries first and the remaining files after them.
        /// </summary>
        private void PopulateSourceList()
        {
            string SourceDir = Path.Combine(GameFiles.LauncherSaveDir, LeftSource);

            if (RightSource != null) {
                SourceDir = Path.Combine(SourceDir, RightSource);
            }

            List<string> fileOrder = GetFileOrder(SourceDir, "file");

            SourceItems.Execute(new Action<IList<string>>(a =>
            {
                a.Clear();
                foreach (string item in fileOrder) { a.Add(item); }
                foreach (string file in Directory.EnumerateFiles(SourceDir))
                {
                    string filename = new FileInfo(file).Name;
                    if (!fileOrder.Contains(filename)) { a.Add(filename); }
                }
            }));
        }

        /// <summary>
        /// Appends each selected file as a path relative to the launcher save directory, built from
        /// the current source choices; paths already in the profile are skipped.
        /// </summary>
        private void AddToProfile(object sender, RoutedEventArgs e)
        {
            ProfileItems.Execute(new Action<IList<string>>(a =>
            {
                foreach (string sel in listSource.SelectedItems)
                {
                    string file = RelativeSavePath(sel);
                    if (!a.Contains(file)) { a.Add(file); }
                }
            }));
        }

        private void RemoveFromProfile(object sender, RoutedEventArgs e)
        {
            if (listProfile.SelectedIndex != -1)
            {
                ProfileItems.Execute(new Action<IList<string>>(a =>
                {
                    foreach (string sel in listProfile.SelectedItems)
                    {
                        a.Remove(sel);
                    }
                }));
            }
        }

        /// <summary>
        /// Moves each selected item up by one, going from the lowest index upward. Items in an
        /// unbroken selected run from the top stay in place: with indexes 0, 1 and 3 selected, 0
        /// and 1 stay and 3 moves to 2.
        /// </summary>
        private void MoveUp(object sender, RoutedEventArgs e)
        {
            if (listProfile.SelectedIndex != -1)
            {
                SortedDictionary<int, string> dict = new SortedDictionary<int, string>();

                foreach (string item in listProfile.SelectedItems)
                {
                    dict.Add(ProfileItems.IndexOf(item), item);
                }

                // i counts the selected items pinned at the top, so a selected item at index i has
                // nowhere to go.
                int i = 0; // Lowest index is index 0.
                foreach (KeyValuePair<int, string> entry in dict)
                {
                    if (entry.Key == i)
                    {
                        i++;
                        continue;
                    }
                    ProfileItems.Move(entry.Key, entry.Key - 1);
                }
            }
        }

        /// <summary>
        /// The mirror of MoveUp: the reversed comparer walks the selection from the highest index
        /// down, and an unbroken selected run at the bottom stays put. With 5 items and indexes 4
        /// and 2 selected, 4 stays and 2 moves to 3.
        /// </summary>
        private void MoveDown(object sender, RoutedEventArgs e)
        {
            if (listProfile.SelectedIndex != -1)
            {
                SortedDictionary<int, string> dict = new SortedDictionary<int, string>(Comparer<int>.Create((x, y) => y.CompareTo(x)));

                foreach (string item in listProfile.SelectedItems)
                {
                    dict.Add(ProfileItems.IndexOf(item), item);
                }

                int i = ProfileItems.Count - 1; // Largest index is ProfileItems.Count - 1
                foreach (KeyValuePair<int, string> entry in dict)
                {
                    if (entry.Key == i)
                    {
                        i--;
                        continue;
                    }
                    ProfileItems.Move(entry.Key, entry.Key + 1);
                }
            }
        }

        /// <summary>
        /// Rebinds the profile list to the chosen profile's collection; a name missing from
        /// Profiles leaves the list unchanged.
        /// </summary>
        private void SelectProfile(object sender, SelectionChangedEventArgs e)
        {
            if (ProfileName != null && Profiles.ContainsKey(ProfileName))
            {
                ProfileItems = Profiles[ProfileName];
                listProfile.ItemsSource = ProfileItems;
                listProfile.UnselectAll();
            }
        }

        /// <summary>
        /// For file "s.dat" with LeftSource "A" and RightSource "B" this gives "A\B\s.dat", or
        /// "A\s.dat" when no subfolder is chosen.
        /// </summary>
        public string RelativeSavePath(string file) { return Path.Combine(RightSource is null ? LeftSource : Path.Combine(LeftSource, RightSource), file); }

        private void btnProfileApply_Click(object sender, RoutedEventArgs e) { this.ApplyProfile(); }

        public void ApplyProfile()
        {
            int count = ApplyProfile(ProfileItems);
            Status.Message(string.Format("Replaced {0} save games successfully.", count), StatusMessage.MessageType.INFORMATION);
        }

        /// <summary>
        /// Walks the launcher save directory recursively and maps each ".name" file's path,
        /// relative to that directory and with the extension removed, to its text. For
        /// "&lt;LauncherSaveDir&gt;\A\B.name" the key is "A\B"; i skips the directory plus its
        /// separator and j is the length of ".name".
        /// </summary>
        private static Dictionary<string, string> ShortsDataset(string target = null, Dictionary<string, string> dict = null)
        {
            if (target == null) { target = GameFiles.LauncherSaveDir; }
            if (dict == null) { dict = new Dictionary<string, string>(); }

            int i = GameFiles.LauncherSaveDir.Length + 1;
            string suf = "*.name";
            int j = suf.Length - 1;
            // Dictionary.Add throws if two files produce the same key.
            foreach (string file in Directory.EnumerateFiles(target, suf)) { dict.Add(file.Substring(i, file.Length - i - j), File.ReadAllText(file)); }
            foreach (string tgt in Directory.EnumerateDirectories(target)) { dict = ShortsDataset(tgt, dict); }

            return dict;
        }

        /// <summary>
        /// Replaces the files in the game's save directory with the profile's items and returns the
        /// number copied; subfolders of the game save directory are left in place.
        /// </summary>
        public static int ApplyProfile(ExtendedObservableCollection<string> items)
        {
            // Create or clear the game's save directory
            if (!Directory.Exists(GameFiles.SaveDir)) { Directory.CreateDirectory(GameFiles.SaveDir); }
            else { foreach (string file in Directory.EnumerateFiles(GameFiles.SaveDir)) { File.Delete(file); } }

            // Copy the selected saves in with a descending timestamp to maintain order
            DateTime date = new DateTime(1998, 9, 4);
            // Built once per apply and used to swap each folder part of a relative path for its
            // display name.
            Dictionary<string, string> shortsDataset = ShortsDataset();

            int count = 0;
            foreach (string shortname in items)
            {
                // For "A\B\s.dat", tokens are A, B and s.dat. At i=1 the key "A" replaces token 0
                // if a name exists for it, and at i=2 the key "A\B" replaces token 1. The file
                // name token is never replaced, and the parts are then joined with " - ".
                string[] filenametokens = shortname.Split(Path.DirectorySeparatorChar);
                string shortpath = filenametokens[0];
                for (int i = 1; i < filenametokens.Length; i++)
                {
                    if (shortsDataset.ContainsKey(shortpath)) { filenametokens[i - 1] = shortsDataset[shortpath]; }
                    shortpath = shortpath + Path.DirectorySeparatorChar + filenametokens[i];
                }
                string longname = string.Join(" - ", filenametokens);

                string sourceFile = Path.Combine(GameFiles.LauncherSaveDir, shortname);
                string destFile = Path.Combine(GameFiles.SaveDir, longname);
                // File.Copy without overwrite throws if two items produce the same long name.
                File.Copy(sourceFile, destFile);

                // Each later item gets a time one minute earlier than the one before it, so
                // sorting by time reproduces the profile order.
                date = date.AddMinutes(-1); // Previous
                File.SetLastWriteTime(destFile, date);
                count++;
            }

            return count;
        }

        /// <summary>
        /// Returns null rather than an empty dictionary when no profile file exists; the
        /// constructor depends on that to create the default profile.
        /// </summary>
        public static Dictionary<string, ExtendedObservableCollection<string>> Load()
        {
            if (File.Exists(ProfilePath))
            {
                return JsonSerializer.Deserialize<Dictionary<string, ExtendedObservableCollection<string>>>(File.ReadAllText(ProfilePath));
            }
            return null;
        }

        /// <summary>
        /// Writes every profile, including unsaved edits to the current one, since ProfileItems
        /// shares its collection with Profiles.
        /// </summary>
        public void Save()
        {
            string newJsonString = JsonSerializer.Serialize(Profiles, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(ProfilePath, newJsonString);
        }

        private void btnProfileSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
            Status.Message("Save game profiles saved successfully.", StatusMessage.MessageType.INFORMATION);
            // Lets the main window refresh its profile list after the profiles are written.
            UpdateConfigWindowProfiles();
        }

        private void btnProfileNew_Click(object sender, RoutedEventArgs e)
        {
            DialogTextInput dialog = new DialogTextInput("Profile Name:", "New Profile", "");
            bool? result = dialog.ShowDialog(this);
            if (result == true)
            {
                NewProfile(dialog.Answer);
                Status.Message("New profile \"" + dialog.Answer + "\" created successfully.", StatusMessage.MessageType.INFORMATION);
            } else {
                Status.Message("Cancelled creating new profile.", StatusMessage.MessageType.WARNING);
            }
        }

        /// <summary>
        /// Empty, null or duplicate names are ignored without a message; a new name is selected at
        /// once, which loads its empty list.
        /// </summary>
        private void NewProfile(string name)
        {
            if (name != null && name != "" && !Profiles.ContainsKey(name))
            {
                Profiles.Add(name, new ExtendedObservableCollection<string>());
                ProfileNameItems.Add(name);
                cmbProfile.SelectedItem = ProfileNameItems.Last();
            }
        }

        private void btnProfileDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Delete " + ProfileName + "?",
                                "Delete Profile",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // The index is chosen before removal: when deleting the last entry, the one above
                // it is selected next, otherwise the item that moves into the same slot.
                int idx = cmbProfile.SelectedIndex;
                if (idx == ProfileNameItems.Count - 1) { idx--; }
                // This guard comes after the confirmation, so the user is asked first and only
                // then told the last profile cannot be removed.
                if (Profiles.Count == 1) { Status.Message("Can't delete the only profile!", StatusMessage.MessageType.WARNING); return; }
                Profiles.Remove(ProfileName);
                ProfileNameItems.Remove(ProfileName);
                cmbProfile.SelectedIndex = idx;
                Status.Message("Profile deleted successfully.", StatusMessage.MessageType.INFORMATION);
            }
        }

        private void UpdateConfigWindowProfiles()
        {
            if (GetConfigWindow != null)
            {
                GetConfigWindow.UpdateSaveProfileList();
            }
        }

        private void OpenGameDir(object sender, RoutedEventArgs e) { GameFiles.OpenInExplorer(GameFiles.SaveDir); }
        private void OpenLauncherDir(object sender, RoutedEventArgs e) { GameFiles.OpenInExplorer(GameFiles.LauncherSaveDir); }

        public void UpdateStatusBarInfo(object sender, RoutedEventArgs e) { Status.UpdateStatusBarInfo(sender, e); }
        public void RemoveStatusBarInfo(object sender, RoutedEventArgs e) { Status.ClearInfo(); }
        private void ClearStatusError(object sender, RoutedEventArgs e) { Status.ClearAll(); }

        private void UpdateMiddleButtons(object sender, SelectionChangedEventArgs e) { UpdateMiddleButtons(); }
        /// <summary>
        /// Add needs a source selection and Remove a profile selection; the move buttons are
        /// enabled whenever the profile has more than one item, even with nothing selected.
        /// </summary>
        private void UpdateMiddleButtons()
        {
            btnAddToProfile.IsEnabled = listSource.SelectedItems.Count != 0;
            btnRemoveFromProfile.IsEnabled = listProfile.SelectedItems.Count != 0;
            btnMoveDown.IsEnabled = btnMoveUp.IsEnabled = listProfile.Items.Count > 1;
        }

        // Based on https://icsharpcode.github.io/SharpZipLib/help/api/ICSharpCode.SharpZipLib.Tar.TarArchive.html
        public void ExtractTGZ(string gzArchiveName, string destFolder)
        {
            // Reads the archive through a gzip stream so the tar reader sees the decompressed
            // data, and closes the tar archive and both streams when extraction finishes.
            Stream inStream = File.OpenRead(gzArchiveName);
            Stream gzipStream = new GZipInputStream(inStream);

            TarArchive tarArchive = TarArchive.CreateInputTarArchive(gzipStream);
            tarArchive.ExtractContents(destFolder);
            tarArchive.Close();

            gzipStream.Close();
            inStream.Close();
        }
    }
}
