/*
 * Deletes the oldest BACKUP_* subfolders of a given folder and keeps only a given number of the
 * newest. Main checks the two arguments, lists and sorts the folders by name, and deletes from the
 * front of that list. A Ctrl-C handler sets the shared CANCEL flag, which the deletion loop checks
 * after each folder. update rewrites the current console line to show progress, and add prints
 * whole lines. Main returns 0 on success, -1 on bad input or any failed deletion, and -100 when
 * cancelled.
 */
using Delimon.Win32.IO;
using System;

namespace DeleteOldBackups {
    class Program {
        /// <summary>
        /// Set by the Ctrl-C handler, which runs on another thread, and read by the deletion loop;
        /// volatile makes that change visible to the loop.
        /// </summary>
        private static volatile bool CANCEL;
        static int Main(string[] args) {
            try {
                if (args == null || args.Length != 2) {
                    showOptions();
                    return -1;
                }
                int ilosc = -1;
                if (!int.TryParse(args[0], out ilosc)) {
                    Console.WriteLine(" 1 parametr jest nieprawidłowy ");
                    showOptions();
                    return -1;
                }
                CANCEL = false;
                Console.CancelKeyPress +=
                    delegate (object sender, ConsoleCancelEventArgs e) {
                        // Cancelling the event keeps the process running, so the folder being
                        // deleted is finished and the loop stops at its next flag check.
                        e.Cancel = true;
                        CANCEL = true;
                    };
                var path = args[1];
                Console.WriteLine(" Szukam w folderze: " + path);
                Console.WriteLine(" Ilość kopii do pozostawienia: " + ilosc);
                var dirs = Directory.GetDirectories(path, "BACKUP_*");
                if (dirs != null && dirs.Length > 0) {
                    // With names like BACKUP_2016-10-16_13-28-12, fixed-width date fields make
                    // name order match time order, so the oldest folders come first.
                    Array.Sort(dirs);
                    Console.WriteLine("\r\n Ilość folderów: " + dirs.Length);
                    if (dirs.Length <= ilosc) {
                        Console.WriteLine(" Nie ma więcej folderów niż "+ ilosc +". Nic nie usuwam\r\n");
                        return 0;
                    }
                    var start = DateTime.Now;
                    string txt = "";
                    int err = 0;
                    // Removes all but the last ilosc entries: with 10 folders and ilosc 3, indexes
                    // 0 to 6 are deleted and the 3 newest stay.
                    for (int a=0; a < dirs.Length-ilosc; a++) {
                        add("");
                        try {
                            txt = dirs[a].ToUpper();
                            // Example: with a width of 80, a 100-character path keeps its first 4
                            // and last 55 characters, 62 in all, so it fits on one line with the
                            // prefix.
                            if (!Console.IsOutputRedirected && txt.Length > (Console.WindowWidth-20)) {
                                txt = txt.Substring(0, 4) + "..." + txt.Substring(txt.Length- (Console.WindowWidth -25));
                            }
                            update("Usuwam folder: " + txt);
                            Directory.Delete(dirs[a],true);
                            if (CANCEL) {
                                return -100;
                            }
                        } catch (Exception e) {

                            Console.WriteLine(" -> Błąd :" + e.Message);
                            // A failed folder does not stop the loop; it only makes the final
                            // result -1.
                            err = -1;
                        }
                    }
                    TimeSpan tisp = start - DateTime.Now;
                    if (CANCEL) {
                        add("\r\n===== Przerwano przez użytkownika (Ctrl-c) =====");
                    } else {
                        add("");
                    }
                    add("===== Koniec !!! ===== Czas pracy: " + tisp.ToString("dd\\.hh\\:mm\\:ss").Replace("00.","").Replace(".", ". "));
                    if (err < 0) {
                        add("Występowały błędy !!!!");
                    }
                    return err;
                } else {
                    Console.WriteLine("\r\n Nie znaleziono folderów do kasowania");
                }
            } catch (Exception e) {
                Console.WriteLine("Błąd !!!");
                Console.WriteLine(e.Message);
                return -1;
            }
            return 0;
        }
        public static void ClearCurrentConsoleLine() {
            bool visible = Console.CursorVisible;
            Console.CursorVisible = false;
            int currentLineCursor = Console.CursorTop;
            // The whole row is overwritten with spaces, then the cursor returns to column 0 so the
            // next Write starts on a blank line; the cursor is hidden meanwhile.
            Console.SetCursorPosition(0, Console.CursorTop);
            Console.Write(new string(' ', Console.WindowWidth));
            Console.SetCursorPosition(0, currentLineCursor);
            Console.CursorVisible = visible;
        }
        private static void update(string p) {
            // Redirected output has no window row to clear, so the text is simply appended.
            if (!Console.IsOutputRedirected) {
                ClearCurrentConsoleLine();
            }
            Console.Write(p);
        }
        private static void add(string p) {
            Console.WriteLine(p);
        }
        private static void showOptions() {
            Console.WriteLine("Wymagane parametry programu:");
            Console.WriteLine(" 1 parametr liczba z ilością kopii do pozostawienia");
            Console.WriteLine(" 2 paramertr ścieżka w której należy szukać subfolderów kopii");
            Console.WriteLine(" Program sortuje foldery wg nazwy aby usuwanie było poprawne foldery muszą mieć w nazwie słowo BACKUP_ i datę np BACKUP_2016-10-16_13-28-12");
        }
    }
}
