/*
 * Shows a step-by-step patch screen for the game executable and checks the game files on disk. The
 * four Check methods run together in PerformChecks and set the shared flags MusicPackNeeded,
 * BackupNeeded and DdrawBackupNeeded. They also set the status texts and button states. Each
 * action (download, backup, extract, patch) ends by calling PerformChecks, so the screen always
 * reflects what is on disk. Patching always starts from the files in GameFiles.BackupDir and
 * writes into GameFiles.LauncherDir. If a directory is not writable, the action is handed to
 * App.RetryAsAdmin along with a command-line flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using System.Security.Cryptography;
using Xceed.Wpf.Toolkit.Primitives;
using patch_manager.Common.Streams;
using patch_manager.Patchers;
using patch_applier;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Diagnostics;

namespace MGSILauncher
{
	/// <summary>
	/// Interaction logic for PatchWindow.xaml
	/// </summary>
	public partial class PatchWindow : Window
	{
		/// <summary>
		/// Bare file names that the constructor joins to LauncherDir, BackupDir or ConfigDir to
		/// build the full paths.
		/// </summary>
		private string ExeFile = "mgsi.exe";
		private string PackedExeFile = "mgsi.upx.exe";
		private string UpxExeFile = "upx.exe";
		private string DdrawFile = "ddraw.dll";

		/// <summary>
		/// Kept in a static field so UpdateSelectedPatchesSummary can recognise the music patch by
		/// its Filename.
		/// </summary>
		private static AvailablePatch AvailablePatchMusic = new AvailablePatch()
		{
			Filename = "mgsi-music-a9.ips",
			Description = "Music Patch"
		};

		/// <summary>
		/// Selecting this patch also applies its ExtraPatches entry. That entry's Target sends it
		/// to ddraw.dll, so PatchExe puts it in a separate group from the executable patches.
		/// </summary>
		private static AvailablePatch AvailablePatchDdraw = new AvailablePatch()
		{
			Filename = "mgsi-nomousecapture-mgsi-a1.ips",
			Description = "Disable SW Mode Mouse Capture",
			ExtraPatches = new List<AvailablePatch>{
				new AvailablePatch{
					Filename = "mgsi-nomousecapture-ddraw-a1.ips",
					Target = "ddraw.dll"
				}
			}
		};

		/// <summary>
		/// The constructor removes the last entry when GameFiles.IsGog is false, so
		/// AvailablePatchDdraw must stay at the end of this list.
		/// </summary>
		public ObservableCollection<AvailablePatch> AvailablePatches { get; } = new ObservableCollection<AvailablePatch>()
		{
			AvailablePatchMusic,
			new AvailablePatch()
			{
				Filename = "mgsi-cheatequip.ips",
				Description = "Weapon & Cheat Hotkeys Together"
			},
			new AvailablePatch()
			{
				Filename = "mgsi-nomouseinput.ips",
				Description = "Disable Mouse Input"
			},
			AvailablePatchDdraw
		};

		/// <summary>
		/// Expected MD5 values, one per file in GameFiles.MdxDir. They use the same lowercase hex
		/// without dashes that MD5For returns, so they can be compared as plain strings.
		/// </summary>
		private static Dictionary<string, string> MDXHash = new Dictionary<string, string>()
		{
			{ "0x02.wav", "5c56104a65bda03f9e5f30e91b7d95d1" },
			{ "0x04.wav", "c752a4026844cab69e28d9651510320e" },
			{ "0x05.wav", "7537d1471a1c80aee40a67b2b162b6fb" },
			{ "0x06.wav", "1416a05dc1a1591e9b2b32e598acebb9" },
			{ "0x07.wav", "a1f255e4348a036a340c8a513ee3e2d8" },
			{ "0x08.wav", "5bf0c69ade4c7094c0156db1a92fd4d8" },
			{ "0x09.wav", "3b338832b6d5315f434032322b26b75d" },
			{ "0x0a.wav", "6c2bf0f845279821983f3124d6e5ed4a" },
			{ "0x0b.wav", "a556add25baf435ba55ce637cf9454c1" },
			{ "0x0c.wav", "7c9958814c7785ff8953d5c466c84282" },
			{ "0x0e.wav", "e6b590874b0cb50aa83f4071321fbb04" },
			{ "0x11.wav", "9e8d2110e3a5dcec0915b99d8b2981c1" },
			{ "0x15.wav", "9610269d0eb1fb4c5b854898a78ea3b6" },
			{ "0x24.wav", "773188bffbd790b9ee925da3748e0592" },
			{ "0x90.wav", "5ad6e9ccf5052aa1662c3eb7725249ab" },
			{ "0x91.wav", "6a7345435d13b915a4140f364033e6e0" },
			{ "0x92.wav", "ad3c0115fdcab6931023d4565ecb8e6e" },
			{ "0x93.wav", "137563525a2a83fc2098cc6220926dab" }
		};
		/// <summary>
		/// Byte lengths compared directly with FileInfo.Length. A backup counts only at
		/// mgsiSizeGood, while a source executable is accepted at either size.
		/// </summary>
		private static int mgsiSizeGood = 2883584;
		private static int mgsiSizePacked = 1008640;

		/// <summary>
		/// Compared against LastWriteTimeUtc of the music pack and the patched executable. Files
		/// written before this moment are reported as outdated.
		/// </summary>
		private static DateTime patchLatestUpdate = new DateTime(2021, 9, 1, 23, 0, 0);

		/// <summary>
		/// The only ddraw.dll length accepted, for both the source file and the backup.
		/// </summary>
		private static int ddrawSize = 1536000;

		/// <summary>
		/// Written by the Check methods and read by later checks, SetPatchButtonEnable and the
		/// selection handler, so they are only current after PerformChecks has run.
		/// </summary>
		private bool MusicPackNeeded;
		private bool BackupNeeded;
		private bool DdrawBackupNeeded;

		private List<MdxFile> MdxFiles = new List<MdxFile>();
		private static string MusicPackFilename = "MGSIMusicPackFull.zip";

		/// <summary>
		/// The patches the user has selected, which PatchExe applies. It is changed by the
		/// selection UI and by PopulatePatchesCollection.
		/// </summary>
		public ObservableCollection<AvailablePatch> PatchesCollection { get; set; } = new ObservableCollection<AvailablePatch>();

		private string PackedBackupExePath;
		private string BackupExePath;
		private string SourceExePath;
		private string BackupDdrawPath;
		private string SourceDdrawPath;
		private string MusicPackPath;

		/// <summary>
		/// MdxFiles is filled and DataContext is set before InitializeComponent, so bindings to
		/// AvailablePatches and PatchesCollection resolve against this window.
		/// </summary>
		public PatchWindow()
		{
			foreach (var kv in MDXHash)
			{
				MdxFiles.Add(new MdxFile(kv.Key, kv.Value));
			}

			DataContext = this;
			InitializeComponent();

			if (!GameFiles.IsGog)
			{
                AvailablePatches.Remove(AvailablePatches.Last());
                grpChecksGOG.Visibility = Visibility.Collapsed;
            }

			cmbPatches.Text = "No patches selected";

			// These paths must be set before PerformChecks, because every check reads them.
			SourceExePath = Path.Combine(GameFiles.LauncherDir, ExeFile);
			BackupExePath = Path.Combine(GameFiles.BackupDir, ExeFile);
			PackedBackupExePath = Path.Combine(GameFiles.BackupDir, PackedExeFile);
			SourceDdrawPath = Path.Combine(GameFiles.LauncherDir, DdrawFile);
			BackupDdrawPath = Path.Combine(GameFiles.BackupDir, DdrawFile);
			MusicPackPath = Path.Combine(MGSIConfig.ConfigDir, MusicPackFilename);

			PerformChecks();
		}

		/// <summary>
		/// Order matters here. CheckMdxDir sets MusicPackNeeded, which CheckMusicPack then reads,
		/// and CheckMusicPack may disable btnStep3 again after CheckMdxDir enabled it.
		/// </summary>
		private void PerformChecks()
		{
			CheckMdxDir();
			CheckMusicPack();
			CheckExeBackup();
			CheckDdrawBackup();
		}

		/// <summary>
		/// Sets MusicPackNeeded if the folder is missing, or if any listed file is missing or has a
		/// hash different from its PatchedHash. With the folder present and all eighteen hashes
		/// matching, the status becomes "Unpacked".
		/// </summary>
		private void CheckMdxDir()
		{
			txtStep3Status.Foreground = Brushes.Red;
			txtStep3Status.ToolTip = null;
			btnStep3.IsEnabled = true;

			if(!Directory.Exists(GameFiles.MdxDir))
			{
				txtStep3Status.Text = "Folder missing";
				btnStep3.IsEnabled = false;
				MusicPackNeeded = true;
				return;
			}
			else
			{
				MusicPackNeeded = false;
			}

			string[] files = Directory.GetFiles(GameFiles.MdxDir);

			foreach(var md in MdxFiles)
			{
				string MdxPath = Path.Combine(GameFiles.MdxDir, md.Filename);
				if (!File.Exists(MdxPath))
				{
					MusicPackNeeded = true;
					continue;
				}

				// Every existing file is read in full and hashed, so this check's cost grows with
				// the size of the music files.
				md.CurrentHash = MD5For(MdxPath);

				if(md.CurrentHash == md.PatchedHash)
				{
					md.Patched = true;
				}
				else
				{
					MusicPackNeeded = true;
				}

			}

			if (MusicPackNeeded)
			{
				txtStep3Status.Foreground = Brushes.Orange;
				txtStep3Status.Text = "Not patched";
			}
			else
			{
				txtStep3Status.Foreground = Brushes.Green;
				txtStep3Status.Text = "Unpacked";
			}
		}

		/// <summary>
		/// Only reports on the downloaded zip when MusicPackNeeded is true. A missing zip also
		/// blocks extraction by disabling btnStep3.
		/// </summary>
		private void CheckMusicPack()
		{
			txtStep1Status.Foreground = Brushes.Green;
			btnStep1.IsEnabled = true;
			if (!MusicPackNeeded)
			{
				txtStep1Status.Text = "Not needed";
				return;
			}

			// While the progress bar is visible a download is still running, so the partially
			// written file is reported as "Not downloaded".
			if (!prgStep1.IsVisible && File.Exists(MusicPackPath))
			{
				FileInfo musicPackFileInfo = new FileInfo(MusicPackPath);
				if (musicPackFileInfo.LastWriteTimeUtc < patchLatestUpdate)
				{
					txtStep1Status.Text = "New pack available";
					txtStep1Status.Foreground = Brushes.Orange;
				}
				else
				{
					txtStep1Status.Text = "Downloaded";
				}
			}
			else
			{
				txtStep1Status.Text = "Not downloaded";
				txtStep1Status.Foreground = Brushes.Orange;
				btnStep3.IsEnabled = false;
			}
		}

		/// <summary>
		/// Sets BackupNeeded and the step 2 and step 4 states from the existence, size and hash of
		/// the backup and source executables.
		/// </summary>
		private void CheckExeBackup()
		{
			// Check if patchable EXE is the correct filename + size

			FileInfo backupExeFile = new FileInfo(BackupExePath);
			FileInfo srcExeFile = new FileInfo(SourceExePath);

			btnStep2.IsEnabled = false;

			btnStep4.Content = "Patch";

			// Only existence is tested here; the backup's size is checked further down.
			if (File.Exists(BackupExePath))
			{
				BackupNeeded = false;
				txtStep2Status.Text = "Backed up";
				txtStep2Status.Foreground = Brushes.Green;
			}
			else
			{
				BackupNeeded = true;

				if (File.Exists(SourceExePath))
				{
					// Two accepted sizes: mgsiSizePacked is the packed executable, which BackupExe
					// unpacks before the backup can be used.
					if (srcExeFile.Length == mgsiSizeGood || srcExeFile.Length == mgsiSizePacked)
					{
						txtStep2Status.Text = "Not backed up";
						txtStep2Status.Foreground = Brushes.Orange;
						btnStep2.IsEnabled = true;
					}
					else
					{
						txtStep2Status.Text = "Wrong size EXE";
						txtStep2Status.Foreground = Brushes.Red;
					}
				}
				else
				{
					txtStep2Status.Text = "Original EXE not found";
					txtStep2Status.Foreground = Brushes.Red;
				}
			}

			if (BackupNeeded)
			{
				txtStep4Status.Text = "Not ready to patch";
				txtStep4Status.Foreground = Brushes.Red;
				btnStep4.IsEnabled = false;
			}
			else if (backupExeFile.Length != mgsiSizeGood)
			{
				// A backup exists but is not the accepted unpacked size, so it is treated as
				// missing and step 2 is offered again.
				txtStep4Status.Text = "Backup of original wrong size";
				txtStep4Status.Foreground = Brushes.Red;
				BackupNeeded = true;
				btnStep4.IsEnabled = false;
				txtStep2Status.Text = "Not backed up";
				txtStep2Status.Foreground = Brushes.Orange;
				btnStep2.IsEnabled = true;
			}
			else
			{
				txtStep4Status.Foreground = Brushes.Orange;
				btnStep4.IsEnabled = true;

				// A source executable of the same length but different content counts as already
				// patched. Its write time then decides whether it is reported as current or as
				// needing the new music patch.
				if (srcExeFile.Exists && MD5For(SourceExePath) != MD5For(BackupExePath) &&  srcExeFile.Length == backupExeFile.Length)
				{
					if(srcExeFile.LastWriteTimeUtc < patchLatestUpdate)
					{
						txtStep4Status.Text = "Apply new music patch";
						txtStep4Status.Foreground = Brushes.Orange;
					}
					else
					{
						txtStep4Status.Text = "Patched";
						txtStep4Status.Foreground = Brushes.Green;
					}
					btnStep4.Content = "Fresh patch";
				}
				else
				{
					txtStep4Status.Text = "Ready to patch";
				}
			}

			// Step 4 can only be enabled once BackupNeeded is false and at least one patch is
			// selected.
			SetPatchButtonEnable();
		}

		/// <summary>
		/// A backup of the wrong size can be replaced by pressing step 2b again. A missing backup
		/// can only be made if the source file has exactly ddrawSize bytes.
		/// </summary>
		private void CheckDdrawBackup()
		{
			btnStep2b.IsEnabled = false;
			DdrawBackupNeeded = true;

			if (File.Exists(BackupDdrawPath))
			{
				FileInfo backupFileInfo = new FileInfo(BackupDdrawPath);
				if(backupFileInfo.Length != ddrawSize)
				{
					txtStep2bStatus.Text = "Not backed up";
					txtStep2bStatus.Foreground = Brushes.Orange;
					btnStep2b.IsEnabled = true;
				}
				else
				{
					txtStep2bStatus.Text = "Backed up";
					txtStep2bStatus.Foreground = Brushes.Green;
					DdrawBackupNeeded = false;
				}
			}
			else
			{
				if (File.Exists(SourceDdrawPath))
				{
					FileInfo sourceFileInfo = new FileInfo(SourceDdrawPath);
					if (sourceFileInfo.Length == ddrawSize)
					{
						txtStep2bStatus.Text = "Not backed up";
						txtStep2bStatus.Foreground = Brushes.Orange;
						btnStep2b.IsEnabled = true;
					}
					else
					{
						txtStep2bStatus.Text = "Wrong size DLL";
						txtStep2bStatus.Foreground = Brushes.Red;
					}
				}
				else
				{
					txtStep2bStatus.Text = "Original DLL not found";
					txtStep2bStatus.Foreground = Brushes.Red;
				}
			}
		}

		private void DownloadMusicPack(object sender, RoutedEventArgs e)
		{
			if (!MusicPackNeeded)
			{
				if (MessageBox.Show("Download the music pack again?", "Confirm Download", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					DownloadMusicPack();
				}
			}
			else
			{
				DownloadMusicPack();
			}
		}

		/// <summary>
		/// The download runs in the background. The progress bar replaces btnStep1 until
		/// DownloadMusicPack_Completed swaps them back.
		/// </summary>
		private void DownloadMusicPack()
		{
			Uri uri = new Uri("https://downloads.example/mgsi/music/MGSIMusicPackFull.zip");

			using (var client = new System.Net.WebClient())
			{
				client.DownloadProgressChanged += DownloadMusicPack_UpdateProgressBar;
				client.DownloadFileCompleted += DownloadMusicPack_Completed;

				prgStep1.Visibility = Visibility.Visible;
				prgtxtStep1.Visibility = Visibility.Visible;
				btnStep1.Visibility = Visibility.Hidden;

				client.DownloadFileAsync(uri, MusicPackPath);
			}
		}

		private void DownloadMusicPack_UpdateProgressBar(object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			prgStep1.Value = e.ProgressPercentage;
		}

		/// <summary>
		/// Runs on success and on failure alike. On failure the user can open a manual download
		/// page instead, and PerformChecks then re-evaluates whatever file is left on disk.
		/// </summary>
		private void DownloadMusicPack_Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			prgStep1.Visibility = Visibility.Hidden;
			prgtxtStep1.Visibility = Visibility.Hidden;
			btnStep1.Visibility = Visibility.Visible;

			if (e.Error != null)
			{
				if (MessageBox.Show("There was a problem downloading the file:\n\n" + e.Error.Message + "\n\nYou can try downloading the music pack manually by clicking OK, and extracting it to the main MGSI directory."
					, "Download failed", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
				{
					Process.Start("https://mega.nz/file/FILE_ID#FILE_KEY");
				}
			}

			PerformChecks();
		}

		private void BackupExe(object sender, RoutedEventArgs e)
		{
			BackupExe();
		}

		/// <summary>
		/// A packed source is kept as PackedBackupExePath, and a second copy at BackupExePath is
		/// unpacked in place by the bundled upx.exe with -d. WaitForExit makes sure the unpacked
		/// size is on disk before PerformChecks measures it.
		/// </summary>
		private void BackupExe()
		{
			GameFiles.CheckBackupDir();

			FileInfo fi = new FileInfo(SourceExePath);
			bool upxExe = fi.Length == mgsiSizePacked;
			var backupPath = upxExe ? PackedBackupExePath : BackupExePath;

			File.Copy(SourceExePath, backupPath, true);

			if (upxExe)
			{
				string tempUpxPath = Path.Combine(MGSIConfig.ConfigDir, UpxExeFile);
				GameFiles.CopyResource(UpxExeFile, tempUpxPath, true);
				File.Copy(PackedBackupExePath, BackupExePath, true);
				Process.Start(tempUpxPath, "-d \"" + BackupExePath + "\"").WaitForExit();
				File.Delete(tempUpxPath);
			}

			PerformChecks();
		}

		private void BackupDdraw(object sender, RoutedEventArgs e)
		{
			BackupDdraw();
		}

		/// <summary>
		/// Overwrites any earlier backup, including one that CheckDdrawBackup rejected for its
		/// size.
		/// </summary>
		private void BackupDdraw()
		{
			GameFiles.CheckBackupDir();
			File.Copy(SourceDdrawPath, BackupDdrawPath, true);
			PerformChecks();
		}

		private void ExtractMusicPack(object sender, RoutedEventArgs e)
		{
			ExtractMusicPack();
		}

		/// <summary>
		/// Any earlier temporary folder is deleted first so the extraction starts empty. Only the
		/// files under the archive's MDX folder are copied, and they overwrite same-named files in
		/// GameFiles.MdxDir.
		/// </summary>
		public void ExtractMusicPack()
		{
			if(App.IsDirectoryWritable(GameFiles.MdxDir, false))
			{
				string tempPackPath = Path.Combine(MGSIConfig.ConfigDir, ".musictmp");
				string tempPackContents = Path.Combine(tempPackPath, "MDX");
				if (Directory.Exists(tempPackPath))
				{
					Directory.Delete(tempPackPath, true);
				}

				ZipFile.ExtractToDirectory(MusicPackPath, tempPackPath);

				foreach (string sourceFile in Directory.EnumerateFiles(tempPackContents))
				{
					string dstFile = Path.Combine(GameFiles.MdxDir, Path.GetFileName(sourceFile));
					File.Copy(sourceFile, dstFile, true);
				}

				Directory.Delete(tempPackPath, true);
			} 
			else
			{
				// The elevated instance is told by this flag to repeat the extraction.
				App.RetryAsAdmin("--music-patch-mdx-unpack", true);
			}

			PerformChecks();
		}

		private void PatchExe(object sender, RoutedEventArgs e)
		{
			PatchExe();
		}

		/// <summary>
		/// Selected patches are flattened together with their ExtraPatches and grouped by Target.
		/// Each group is then applied in one PatchApplier.Patch call from the backup copy to the
		/// launcher copy. For example, selecting the music and no-mouse-capture patches gives a
		/// ddraw.dll group holding one IpsPatcher and a group holding the two executable patches
		/// under their own Target. Because the input is always the backup, patching again does not
		/// stack on earlier output.
		/// </summary>
		public void PatchExe()
		{
			if(App.IsDirectoryWritable(GameFiles.LauncherDir, false))
			{
				var allPatches = new List<AvailablePatch>();
                foreach (AvailablePatch patch in PatchesCollection)
                {
                    allPatches.Add(patch);
                    foreach (AvailablePatch p in patch.ExtraPatches)
                        allPatches.Add(p);
                }

				Dictionary<string, List<IPatcher>> targetPatchers = new Dictionary<string, List<IPatcher>>();

				foreach(AvailablePatch patch in allPatches)
				{
					string patchName = patch.Filename;
					string patchPath = Path.Combine(MGSIConfig.ConfigDir, patchName);
					// Each .ips resource is written out to ConfigDir so IpsPatcher can open it by
					// path.
					GameFiles.CopyResource(patchName, patchPath, true);

					if (!targetPatchers.ContainsKey(patch.Target))
					{
						targetPatchers.Add(patch.Target, new List<IPatcher>());
					}

					targetPatchers[patch.Target].Add(new IpsPatcher(patchPath));
				}

				foreach(var tp in targetPatchers)
				{
					string target = Path.Combine(GameFiles.BackupDir, tp.Key);
					string output = Path.Combine(GameFiles.LauncherDir, tp.Key);

					PatchApplier.Patch(tp.Value, target, output);
				}
			} 
			else
			{
				// Only the top-level filenames, joined with ';', are passed on. The elevated
				// instance can rebuild the selection from them through PopulatePatchesCollection,
				// where each AvailablePatch still carries its ExtraPatches.
				var names = string.Join(";", PatchesCollection.Select(x => x.Filename).ToArray());
				App.RetryAsAdmin("--music-patch-exe-patch " + names, true);
			}
			
			PerformChecks();
		}


		private void OpenPatchWebpage(object sender, RoutedEventArgs e)
		{
			OpenPatchWebpage();
		}

		private void OpenPatchWebpage()
		{
			Process.Start("https://downloads.example/mgsi/music/");
		}

		/// <summary>
		/// Keeps AvailablePatches' order and ignores names that match no available patch. An empty
		/// array leaves the selection empty.
		/// </summary>
		public void PopulatePatchesCollection(string[] filenames)
		{
			PatchesCollection.Clear();
			foreach(var ap in this.AvailablePatches)
			{
				if (filenames.Contains(ap.Filename))
				{
					PatchesCollection.Add(ap);
				}
			}
		}

		private static string MD5For(string filename)
		{
			using (var md5 = MD5.Create())
			{
				using (var stream = File.OpenRead(filename))
				{
					return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
				}
			}
		}

		/// <summary>
		/// While a prerequisite is missing, the music or no-mouse-capture patch is removed again as
		/// soon as it is checked. The Enabled test means unchecking it is never blocked.
		/// </summary>
		private void UpdateSelectedPatchesSummary(object sender, ItemSelectionChangedEventArgs e)
		{
			var patchItem = e.Item as AvailablePatch;

			if(MusicPackNeeded && patchItem.Filename.Equals(AvailablePatchMusic.Filename) && patchItem.Enabled)
			{
				PatchesCollection.Remove(patchItem);
				MessageBox.Show("Make sure the music pack above is downloaded and unpacked, before selecting the patch here.", "Music patch not available");
				return;
			}

			if (DdrawBackupNeeded && patchItem.Filename.Equals(AvailablePatchDdraw.Filename) && patchItem.Enabled)
			{
				PatchesCollection.Remove(patchItem);
				MessageBox.Show("Make sure ddraw.dll above is backed up, before selecting the patch here.", "No mouse capture patch not available");
				return;
			}

			// With one patch selected its Description is shown; with three, for example, the text
			// reads "3 patches selected".
			string patchesSelectedText = "";
			int patchCount = PatchesCollection.Count();

			if (patchCount == 0)
			{
				patchesSelectedText = "No patches selected";
			}
			else if (patchCount == 1)
			{
				patchesSelectedText = PatchesCollection.First().Description;
			}
			else
			{
				patchesSelectedText = string.Format("{0} patches selected", patchCount);
			}

			cmbPatches.Text = patchesSelectedText;
			SetPatchButtonEnable();
		}

		private void SetPatchButtonEnable()
		{
			btnStep4.IsEnabled = !BackupNeeded && PatchesCollection.Count() != 0;
		}
	}
}
