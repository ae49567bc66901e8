/*
 * Offers an available plug-in update and shows the newest block of release notes. On download it
 * asks the server for a link, lets the user pick a folder and streams the zip there with a
 * progress bar. After a complete download, Explorer opens with the file selected and the window
 * closes. Failures are appended to an in-memory log named AutoUpdate, which is saved before the
 * window closes. The account check creates this window on its own dispatcher thread, so the awaits
 * here resume on that thread.
 */
using Autodesk.Revit.UI;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using LantaNix.App;
using LantaNix.Communication;
using LantaNix.ErrorManagement;
using System;
using System.IO;
using System.Diagnostics;
using System.Security.Policy;
using System.Security.AccessControl;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace LantaNix.App;

public partial class NewVersionWindow : Window
{
    public string NewVersion { get; set; }
    public string AllReleaseNotes { get; set; }
    public string NewestReleaseNotes { get; set; }
    public string DirectoryPath { get; set; } = "";
    public string FilePath { get; set; } = "";

    public InMemoryLog InMemoryLog { get; set; } = InMemoryLog.InitializeLogFile("AutoUpdate");

    public NewVersionWindow(string newVersionNumber, string releaseNotes)
    {
        InitializeComponent();
        NewVersion = simpleText.BelvodorRevitPlugin + newVersionNumber;
        AllReleaseNotes = releaseNotes;
        ShowNewestReleaseNotes();
        DataContext = this;
    }
    /// <summary>
    /// The link is requested before the folder is chosen. If the folder dialog is cancelled,
    /// DirectoryPath stays empty or keeps an earlier choice; with an empty path the Exists test
    /// fails and nothing is downloaded.
    /// </summary>
    private async void DownloadBtn_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var downloadResponse = await BelvodorRequest.GetResponseAsync(new DownloadLinkRequest());

            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = simpleText.SelectFolderForA + NewVersion + simpleText.File
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DirectoryPath = dialog.SelectedPath;
            }

            if (System.IO.Directory.Exists(DirectoryPath))
            {
                Uri uri = new Uri(downloadResponse.DownloadLink);
                // NewVersion already carries the localized plug-in label before the number, so the
                // zip is named after that whole text.
                FilePath = System.IO.Path.Combine(DirectoryPath, NewVersion + ".zip");

                statusBar.Visibility = Visibility.Visible;


                await DownloadFileAsync(uri, FilePath);

            }
        }
        catch (Exception ex)
        {
            InMemoryLog.AppendExceptionDetails(ex);
            InMemoryLog.Save();
            Close();
        }
    }
    private static readonly HttpClient Client = new HttpClient();


    /// <summary>
    /// Streams in 8 KB chunks as soon as the headers arrive rather than buffering the whole body,
    /// and overwrites any existing file at the path. Errors are logged here and rethrown to the
    /// click handler, which saves the log and closes the window.
    /// </summary>
    private async Task DownloadFileAsync(Uri fileUrl, string destinationPath)
    {
        try
        {
            using var response = await Client.GetAsync(fileUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            // Without a Content-Length header the total is -1, and the progress bar is left
            // untouched.
            var totalBytes = response.Content.Headers.ContentLength ?? -1L;
            var canReportProgress = totalBytes != -1;

            using var contentStream = await response.Content.ReadAsStreamAsync();
            using var fileStream = new FileStream(destinationPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, 8192, true);

            var buffer = new byte[8192];
            long totalRead = 0;
            int bytesRead;

            while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await fileStream.WriteAsync(buffer, 0, bytesRead);
                totalRead += bytesRead;

                // Wykonaj aktualizację na wątku GUI
                if (canReportProgress)
                {
                    // Multiplying before dividing keeps integer precision: 4,096 of 16,384 bytes
                    // gives 25.
                    var progressPercentage = (int)(totalRead * 100 / totalBytes);

                    progressBar.Value = progressPercentage;
                    progressText.Text = ($"{progressPercentage}%");
                }
            }

            Wc_DownloadFileCompleted();
        }
        catch (Exception ex)
        {
            InMemoryLog.AppendExceptionDetails(ex);
            throw;
        }
    }

    private void Wc_DownloadFileCompleted()
    {
        // Explorer's /select, switch opens the folder with the downloaded file highlighted; the
        // quotes keep paths containing spaces intact.
        string path = "/select, \"" + FilePath + "\"";
        Process.Start("explorer.exe", path);
        Close();
    }



    private void CloseBtn_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Takes lines up to the first empty one; for example, lines v2, item, empty, v1 yield v2 and
    /// item joined by a newline. Trailing line breaks are trimmed, and if the first line is empty
    /// the result stays null.
    /// </summary>
    void ShowNewestReleaseNotes()
    {
        string[] lines = AllReleaseNotes.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

        foreach (string line in lines)
        {
            if (string.IsNullOrEmpty(line))
            {
                break;
            }
            else
            {
                NewestReleaseNotes += (string.Join(Environment.NewLine, line + Environment.NewLine));
            }
        }

        NewestReleaseNotes = NewestReleaseNotes?.TrimEnd('\r', '\n');
    }
    /// <summary>
    /// Opens the full release notes modally over this window.
    /// </summary>
    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
        var releaseNotesWindow = new ReleaseNotesWindow(AllReleaseNotes);
        releaseNotesWindow.ShowDialog();
    }
}
