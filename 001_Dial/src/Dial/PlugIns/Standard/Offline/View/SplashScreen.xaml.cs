/*
 * Picks the splash image: demo mode loads Config/SplashScreen.png from disk next to the executing
 * assembly, and otherwise the image packed into the application's resources is used.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Dial.PlugIns.Standard.Offline.View
{
   public partial class SplashScreen
   {
      public SplashScreen(bool demoMode)
      {
         InitializeComponent();

         if (demoMode)
         {
            // If the assembly directory is null, the path becomes the relative
            // "Config/SplashScreen.png", and new Uri then throws UriFormatException.
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                                    ?? string.Empty, "Config/SplashScreen.png");
            var splashScreenUri = new Uri(path);

            SplashScreenImage.Source = new BitmapImage(splashScreenUri);
         }
         else
         {
            var splashScreenUri = new Uri("pack://application:,,,/Resources/Images/SplashScreen.png");

            SplashScreenImage.Source = new BitmapImage(splashScreenUri);
         }
      }
   }
}
