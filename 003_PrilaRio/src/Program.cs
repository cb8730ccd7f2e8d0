/*
 * Copies a whole source folder tree into a destination folder from the command line, using the
 * Delimon.Win32.IO file and directory types. Main checks the two arguments, creates the
 * destination if needed, hooks Ctrl+C to a shared cancel flag and starts DirectoryCopy on the
 * root. DirectoryCopy copies a folder's files and then recurses into its subfolders, updating
 * static counters that drive a single progress line. Its result becomes the exit code: 0 on
 * success, -1 after any error, -100 after cancellation, and -2 for wrong arguments.
 */
using System;
using System.Collections.Generic;
using Delimon.Win32.IO;

namespace PrilaRio
{
    class Program
    {
        /// <summary>
        /// Set by the Ctrl+C handler on another thread and polled by DirectoryCopy before each file
        /// and each subfolder; volatile so the polling loop sees the change.
        /// </summary>
        private static volatile bool CANCEL;

        /// <summary>
        /// Running totals shared across the whole recursion: files copied, their bytes, and the MB
        /// figure at the last progress print.
        /// </summary>
        private static long copied = 0;
        private static long copiedBytes = 0;
        private static double lastMB = 0;

        private static void info()
        {
            Console.WriteLine("Program do robienia kopii folderów w raz z plikami i subfolderami");
            Console.WriteLine("Zastępuje polecenie xcopy. Dodatkowo może kopiować bardzo długie ścieżki\r\nnieobsługiwane przez standartowe xcopy\r\n");
            Console.WriteLine("Wprowadź poprawie parametry:");
            Console.WriteLine(" 1. Folder źródłowy");
            Console.WriteLine(" 2. Folder docelowy");
            Console.Write("".PadLeft(80, '='));
            Console.WriteLine("".PadLeft(56, ' ')+"(c)'2016 Jan Nowak\r\n");
        }

        /// <summary>
        /// Nothing is copied unless exactly two arguments are given.
        /// </summary>
        static int Main(string[] args)
        {
            if (args == null || args.Length != 2)
            {
                info();
                return -2;
            }

            string SRC = args[0];
            string DST = args[1];

            Console.WriteLine("Kopiuję z:  "+SRC);
            Console.WriteLine("Kopiuję do: "+DST);

            try
            {
                // The destination is created before the checks, so the check on it below fails
                // only if creation left no folder there.
                if (!Delimon.Win32.IO.Directory.Exists(DST))
                {
                    Delimon.Win32.IO.Directory.CreateDirectory(DST);
                }

                bool test = true;

                if (!Delimon.Win32.IO.Directory.Exists(SRC))
                {
                    test = false;
                }
                if (!Delimon.Win32.IO.Directory.Exists(DST))
                {
                    test = false;
                }

                if (!test)
                {
                    Console.WriteLine("Błąd !!!");
                    if (!Delimon.Win32.IO.Directory.Exists(SRC))
                        Console.WriteLine("Katalog źródłowy nie istnieje");
                    if (!Delimon.Win32.IO.Directory.Exists(DST))
                        Console.WriteLine("Katalog doceowy nie istnieje");
                    return -1;
                }

                CANCEL = false;
                // Setting e.Cancel keeps the process alive, so the copy stops at its next check of
                // CANCEL and Main still prints the summary.
                Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) {
                    e.Cancel = true;
                    CANCEL = true;
                };

                DateTime start = DateTime.Now;
                int result = DirectoryCopy(SRC, DST, true, true);
                TimeSpan T = start - DateTime.Now;

                if (CANCEL)
                    add("\r\n===== Przerwano przez użytkownika (Ctrl-c) =====");
                else
                    add("");

                // With a zero day count "00.01:02:03" becomes "01:02:03"; otherwise the day
                // separator gains a space, as in "02. 01:02:03".
                add("===== Koniec !!! ===== Czas pracy: " + T.ToString(@"dd\.hh\:mm\:ss").Replace("00.","").Replace(".", ". "));
                // A cancelled run (-100) does not print the error line.
                if (result < 0 && result!=-100)
                    add("Występowały błędy !!!!");
                return result;

            }

            catch (Exception ex)
            {
                ReportError(ex.Message);
                return -1;
            }
        }
        
        /// <summary>
        /// root is true only for the top call, whose timestamps are left alone. Returns 0, -1 or
        /// -100.
        /// </summary>
        private static int DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool root)
        {
            string strSourceDirName = "";
            int result = 0;

            try
            {
                if (CANCEL)
                    return -100;

                // The upper-cased name is used only in error messages.
                strSourceDirName = sourceDirName.ToUpper();

                DirectoryInfo dir = new DirectoryInfo(sourceDirName);

                if (!dir.Exists)
                {
                    ReportError(strSourceDirName + " -> Katalog nie istnieje");
                    return -1;
                }

                DirectoryInfo[] dirs = dir.GetDirectories();

                if (!Delimon.Win32.IO.Directory.Exists(destDirName))
                {
                    Delimon.Win32.IO.Directory.CreateDirectory(destDirName);
                }

                FileInfo[] files = dir.GetFiles();

                foreach (FileInfo file in files)
                {
                    if (CANCEL)
                        return -100;

                    String temppath = Path.Combine(destDirName, file.Name);
                    // Existing files at the destination are overwritten.
                    file.CopyTo(temppath, true);
                    copied++;
                    copiedBytes += file.Length;

                    FileInfo file1 = new FileInfo(temppath);
                    // Replaces all attributes of the copy with Archive alone, so flags such as
                    // read-only or hidden on the source are not kept.
                    file1.Attributes = FileAttributes.Archive;

                    double copiedMB = (copiedBytes / 1048576.0);
                    // Prints on the first file (lastMB is 0), after more than 5 MB since the last
                    // print, or on every 33rd file; for example lastMB 10.0 and copiedMB 15.2
                    // gives 5.2 > 5 and a print.
                    if (copiedMB - lastMB > 5 || lastMB == 0 || (copied % 33) == 0)
                    {
                        lastMB = copiedMB;

                        // Totals of 1024 MB or more are shown in GB, so 2048 MB shows as 2.00 GB.
                        if (copiedMB < 1024)
                            ReportProgress(1, copied + " plików / " + copiedMB.ToString("N1")+" MB");
                        else
                            ReportProgress(1, copied + " plików / " + (copiedMB / 1024.0).ToString("N2") + " GB");
                    }

                    
                }

                if (copySubDirs)
                {
                    foreach (DirectoryInfo subdir in dirs)
                    {
                        if (CANCEL)
                            return -100;

                        string temppath = Path.Combine(destDirName, subdir.Name);
                        // A failing subfolder does not stop its siblings; its -1, or -100 when
                        // cancelled, is kept and returned once they are done.
                        result = Math.Min(result, DirectoryCopy(subdir.FullName, temppath, copySubDirs, false));
                    }
                }

                // Timestamps are set after the children are copied, since writing into the folder
                // would change its last write time.
                if (!root)
                {
                    Delimon.Win32.IO.Directory.SetCreationTime(destDirName, dir.CreationTime);
                    Delimon.Win32.IO.Directory.SetLastAccessTime(destDirName, dir.LastAccessTime);
                    Delimon.Win32.IO.Directory.SetLastWriteTime(destDirName, dir.LastWriteTime);
                }
            }
            catch(Exception ex)
            {
                // Any exception abandons the rest of this folder and returns -1, while the parent
                // carries on with the sibling folders.
                ReportProgress(2, strSourceDirName + " ->" + ex.Message);
                return -1;
            }

            return result;
        }
        private static void ReportError(string p)
        {
            Console.WriteLine("Błąd !!!");
            Console.WriteLine(p);
        }
        private static void ReportProgress(int p, string p2)
        {
            // Type 1 rewrites the status line in place; type 2 starts with a line break so the
            // error goes below the progress text.
            switch (p)
            {
                case 1:
                    update("Skopiowano: "+p2);
                    break;
                case 2:
                    add("\r\nBłąd kopiowania: " + p2+" ");
                    break;
            }
        }
        private static void add(string p)
        {
            Console.WriteLine(p);
        }
        /// <summary>
        /// Blanks the current line with a window width of spaces, then puts the cursor back at
        /// column 0 so the next Write replaces it.
        /// </summary>
        public static void ClearCurrentConsoleLine()
                {
                    var visible = Console.CursorVisible;
                    Console.CursorVisible = false;
                    var currentLine = Console.CursorTop;
                    Console.SetCursorPosition(0, Console.CursorTop);
                    Console.Write(new string(' ', Console.WindowWidth));
                    Console.SetCursorPosition(0, currentLine);
                    Console.CursorVisible = visible;
                } 

        private static void update(string p)
        {
            // When output is redirected the cursor calls are skipped and progress text is simply
            // appended.
            if (!Console.IsOutputRedirected)
                ClearCurrentConsoleLine();
            Console.Write(p);
        }

    }
}
