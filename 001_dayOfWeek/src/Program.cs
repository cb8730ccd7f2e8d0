/*
 * Reports today's day of the week as the process exit code (errorlevel) and, unless silenced,
 * prints it. Main reads the switches, maps DateTime.Now to a number from 1 to 7 in one of two
 * numberings, and returns that number. Exit code 0 means the help text was shown, and -1 means an
 * exception occurred.
 */
using System;

namespace dayOfWeek
{
    class Program
    {
        static void help()
        {
            Console.WriteLine("Program zwraca errorlevel jako dzien tygodnia");
            Console.WriteLine("1- poniedzialek 2-wtorek itd");
            Console.WriteLine("Opcjonalny parametr /N - zmienia dzialanie na: 1-niedziela 2-wtorek itd..");
            Console.WriteLine("Opcjonalny parametr /Q - powoduje że program nic nie wypisuje na ekranie");
            Console.Write("================================================================================"+
                "                                                        ");
            Console.WriteLine("(c)'2016 Jan Nowak\r\n");
        }
        static int Main(string[] args)
        {
            var readN = false;
            var readQ = false;

            try  
	        {
                if ((args != null) && (args.Length > 0))
                {
                    var st = args[0].ToUpper();
                    // Only the first argument is checked. If it is neither /N nor /Q, help is
                    // printed and 0 is returned. Later unrecognised arguments are silently
                    // ignored.
                    if ((st != "/N") && (st != "/Q"))
                    {
                        help();
                        return 0;
                    }
                    foreach (var arg in args)
                    {
                        if (arg.ToUpper() == "/N")
                        {
                            readN = true;
                        }
                        if (arg.ToUpper() == "/Q")
                        {
                            readQ = true;
                        }
                    }
                }

                // Starts with Sunday=0 through Saturday=6.
                var dow = 0;
                DateTime t = DateTime.Now;
                        switch (t.DayOfWeek)
                        {
                            case DayOfWeek.Sunday: dow = 0; break;
                            case DayOfWeek.Monday: dow = 1; break;
                            case DayOfWeek.Tuesday: dow = 2; break;
                            case DayOfWeek.Wednesday: dow = 3; break;
                            case DayOfWeek.Thursday: dow = 4; break;
                            case DayOfWeek.Friday: dow = 5; break;
                            case DayOfWeek.Saturday: dow = 6; break;
                         }
                        // With /N every value shifts up by one, so Sunday becomes 1 and Saturday
                        // 7. Otherwise only Sunday moves from 0 to 7, giving Monday=1 through
                        // Sunday=7.
                        if (readN)
                        {
                            dow++;
                        }
                        else
                        {
                            if (dow == 0) dow = 7;
                        }
                        if (!readQ)
                        {
                            Console.WriteLine((DateTime.Now.DayOfWeek).ToString()+" ->"+dow);
                        }
                        // This value becomes the process exit code.
                        return dow;
            }
            catch (Exception ex)
	        {
		        Console.WriteLine(ex.Message);
            }
            // Reached only after an exception was caught and its message printed.
            return -1;
        }
    }
}
