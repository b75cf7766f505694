// The phone host stand-in (see README.md): a console program that plays the phone. It launches
// FlashlightXT as the phone does and reads commands, one a line, from standard input; after each
// it prints what the phone shows. "help" lists the commands.
using System;
using System.Globalization;
using System.Reflection;
using PhoneStandIn;

namespace PhoneHost
{
    public static class Program
    {
        const string Help = @"commands:
  tap NAME|TEXT             tap an element by x:Name, or a button by its text
  touch NAME X Y            press and lift at a point of an element
  drag NAME X Y DX DY       press at a point, move by DX DY, lift
  menu TEXT                 open the app bar's menu and choose an item
  button TEXT               press the app bar's button
  swipe                     swipe the pivot to its next item
  back | start | return     the Back key; leave the app with Start; return to it
  lock | unlock             the lock screen
  shutter                   the camera's shutter key
  battery N | charger on|off
  wait SECONDS              let time pass
  state [NAME]              what the phone shows, or the values of an element
  quit";

        public static int Main(string[] args)
        {
            string storage = "phone-storage";
            bool hasFlash = true;
            double cameraOpenSeconds = 0;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--storage": storage = args[++i]; break;
                    case "--no-flash": hasFlash = false; break;
                    case "--camera-delay": cameraOpenSeconds = Number(args[++i]); break;
                    default:
                        Console.Error.WriteLine("options: [--storage DIR] [--no-flash] [--camera-delay SECONDS]");
                        return 2;
                }
            }

            Phone phone = Phone.Launch(Assembly.Load("FlashlightXT"), storage, hasFlash, cameraOpenSeconds);
            Console.WriteLine(phone.Describe());
            string line;
            while (!phone.Ended && (line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                string rest = line.Trim().Substring(words[0].Length).Trim();
                try
                {
                    switch (words[0])
                    {
                        case "tap": phone.Tap(rest); break;
                        case "touch": phone.Touch(words[1], Number(words[2]), Number(words[3])); break;
                        case "drag": phone.Drag(words[1], Number(words[2]), Number(words[3]), Number(words[4]), Number(words[5])); break;
                        case "menu": Report(phone.ChooseMenuItem(rest), "no menu item " + rest); break;
                        case "button": Report(phone.PressAppBarButton(rest), "no app bar button " + rest); break;
                        case "swipe": phone.Swipe(); break;
                        case "back": phone.Back(); break;
                        case "start": phone.Leave(); break;
                        case "return": phone.Return(); break;
                        case "lock": phone.Lock(); break;
                        case "unlock": phone.Unlock(); break;
                        case "shutter": phone.PressShutter(); break;
                        case "battery": phone.SetBattery(int.Parse(words[1])); break;
                        case "charger": phone.SetCharger(words[1] == "on"); break;
                        case "wait": phone.Wait(Number(words[1])); break;
                        case "state":
                            Console.WriteLine(rest == "" ? phone.Describe() : phone.Describe(rest));
                            continue;
                        case "quit": return 0;
                        default:
                            Console.WriteLine(Help);
                            continue;
                    }
                }
                catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
                {
                    Console.WriteLine(e.Message);
                    continue;
                }
                Console.WriteLine(phone.Describe());
            }
            return 0;
        }

        static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        static void Report(bool fDone, string otherwise)
        {
            if (!fDone)
            {
                Console.WriteLine(otherwise);
            }
        }
    }
}
