/*
 * A process-wide singleton that drives periodic wallpaper regeneration. Construction loads the
 * timer settings and, if they exist, builds a timer whose interval comes from them; Start only
 * runs a timer that was actually built. Each tick calls ChangeWallpaperNow, which does nothing
 * under a trial license. Otherwise it reloads the picture and background settings and either
 * reuses the saved arrangement or randomizes the background, layout, picture count, size, no-zone
 * blocks and iTunes case options. It then hands everything to the shared background generator.
 * Memory is flushed after construction, after each change request and whenever the generator
 * reports completion.
 */
using System;
using System.IO;
using System.Reflection;
using System.Timers;
using log4net;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Garbera.Util;

namespace PhotoStackerChanger
{
   class TimerManager
   {
      private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
      /// <summary>
      /// The static initializer creates the one instance when the class is first used, so the
      /// constructor's settings loading and event wiring run once, before GetInstance can return.
      /// </summary>
      private static TimerManager instance = new TimerManager();

      private TimerSettings timerSettings;
      /// <summary>
      /// Holds the picture settings used by the last change; each change compares the freshly
      /// loaded settings against it to decide whether the image manager must be rebuilt.
      /// </summary>
      private PictureSourceSettings pictureSettings;
      private System.Timers.Timer timer;
      /// <summary>
      /// Counts timer ticks since startup and is used only in the log message.
      /// </summary>
      private int elapsedCount;

      /// <summary>
      /// Field initializers run before the constructor body, so the generator already exists when
      /// the constructor subscribes to its WorkCompleted event.
      /// </summary>
      private BackgroundGenerator m_Generator = PhotoStackerController.GetBackgroundGenerator();

      public static TimerManager GetInstance()
      {
         return instance;
      }

      /// <summary>
      /// Private constructor for singleton
      /// </summary>
      private TimerManager() 
      {
         log.Debug( "Creating new TimerManager" );
         this.SetupTimer();
         // The constructor runs only once, so the handler is attached once and each finished
         // generation triggers one memory flush.
         m_Generator.WorkCompleted += new Garbera.Util.Threading.WorkCompleteEvent( Generator_WorkCompleted );

         MemoryManagement.FlushMemory();
      }

      /// <summary>
      /// Setups the timer manager so it can work properly
      /// </summary>
      private void SetupTimer()
      {
         log.Debug( "Loading PhotoStackerChanger settings" );
         timerSettings = (TimerSettings) PhotoStackerController.LoadSettings( SettingsType.Timer );
         // With no timer settings the timer stays null, so Start does nothing and IsRunning
         // returns false.
         if( timerSettings == null ) return;

         log.Debug( "Setting up the system timer" );
         timer = new System.Timers.Timer();
         // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default, so
         // ChangeWallpaperNow runs off the form's thread once per interval; the first change comes
         // one interval after Start, not at Start.
         timer.Elapsed += new ElapsedEventHandler( timer_Elapsed );
         timer.Interval = timerSettings.GetMilliseconds();
      }

      /// <summary>
      /// Timer change event.  This processes the change of the pictures.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void timer_Elapsed( object sender, ElapsedEventArgs e )
      {
         elapsedCount++;
         log.Debug( "Timer elapsed! (" + elapsedCount + ")" );
         this.ChangeWallpaperNow();
      }

      /// <summary>
      /// Initiates a wallpaper change.
      /// </summary>
      public void ChangeWallpaperNow()
      {
         log.Debug( "Checking license to determing is PhotoStackChanger is allowed" );
         // A trial license blocks every change, whether it was triggered by the timer or by a
         // direct call.
         if( PhotoStackerController.GetLicenseType() == Garbera.Licensing.LicenseType.Trial )
         {
            log.Debug( "License does not allow changer." );
            return;
         }

         log.Debug( "Changing the wallpaper now" );
         ArrangementSettings arrangementSettings = null;
         // This local shadows the field of the same name; the field is only reached through
         // this.pictureSettings.
         PictureSourceSettings pictureSettings = (PictureSourceSettings) PhotoStackerController.LoadSettings( SettingsType.PictureSource );

         // If settings change, need to reget ImageManager
         if ( (this.pictureSettings == null) || ( !pictureSettings.Equals( this.pictureSettings ) ) )
         {
            log.Debug( "New picture settings" );
            // After this assignment the field and the local refer to the same object, so the
            // iTunes options changed further down also land in the cached copy.
            this.pictureSettings = pictureSettings;
            PhotoStackerController.SetImageManager( pictureSettings );
         }

         BackgroundSettings backgroundSettings = (BackgroundSettings) PhotoStackerController.LoadSettings( SettingsType.Background );
         // MostRecent reuses the saved arrangement and leaves the loaded background untouched; any
         // other value randomizes both.
         if( this.timerSettings.SettingsUse == TimerSettings.SettingsUseType.MostRecent )
         {
            log.Debug( "Using most recent saved settings" );
            arrangementSettings = (ArrangementSettings) PhotoStackerController.LoadSettings( SettingsType.Arrangement );
         }
         else
         {
            log.Debug( "Using random settings" );
            Random rand = new Random();

            // Randomizing background
            int bType = rand.Next( 0, 3 );  // Includes 0, excludes 3
            // Each of the three background types has a one-in-three chance; the switch below then
            // fills in the detail that type needs.
            switch ( bType )
            {
               case 0:
                  backgroundSettings.BackgroundType = BackgroundType.Color;
                  break;
               case 1:
                  backgroundSettings.BackgroundType = BackgroundType.Tile;
                  break;
               case 2:
                  backgroundSettings.BackgroundType = BackgroundType.Picture;
                  break;
            }
            switch( backgroundSettings.BackgroundType )
            {
               case BackgroundType.Color:
                  // Each channel spans 0 to 255, and the three-argument FromArgb makes the color
                  // fully opaque.
                  int r = rand.Next( 0, 256 );
                  int g = rand.Next( 0, 256 );
                  int b = rand.Next( 0, 256 );
                  
                  System.Drawing.Color c = System.Drawing.Color.FromArgb( r, g, b );
                  backgroundSettings.setBackgroundColor( c );
                  break;
               case BackgroundType.Tile:
                  String[] tiles = null;

                  String tileDirectory = PhotoStackerController.GetConstants().TileStoragePath;
                  if( Directory.Exists( tileDirectory ) )
                  {
                     // Only .jpg files directly inside the tile folder are picked up, not files in
                     // its subfolders.
                     tiles = Directory.GetFiles( tileDirectory, "*.jpg" );
                  }
                  if( tiles == null || tiles.Length == 0 )
                  {
                     // A missing folder or one without .jpg files falls back to a dark gray solid
                     // color, and the type is switched to Color to match.
                     backgroundSettings.setBackgroundColor( System.Drawing.Color.FromArgb( 25, 25, 25 ) );
                     backgroundSettings.BackgroundType = BackgroundType.Color;
                  }
                  else
                  {
                     int tileIndex = rand.Next( 0, tiles.Length );
                     backgroundSettings.BackgroundTile = tiles[tileIndex];
                  }

                  break;
               // The Picture type keeps whatever values the loaded background settings already
               // hold.
               case BackgroundType.Picture:
                  // Do nothing
                  break;
            }

            // Setting up the ArrangementSettings
            arrangementSettings = new ArrangementSettings();
            // 0 gives Scattered and 1 gives Tiled, each with an even chance.
            int layout = rand.Next( 0, 2 );
            if( layout == 0 )
               arrangementSettings.LayoutStyle = LayoutStyle.Scattered;
            else
               arrangementSettings.LayoutStyle = LayoutStyle.Tiled;

            // Setting up the ArrangementSettings
            int availableCount = PhotoStackerController.GetImageManager().GetAvailableImageCount();
            // For Flickr and Picasa only images already cached are counted, rather than all
            // available ones.
            if ( pictureSettings.SourceType == SourceType.Flickr || pictureSettings.SourceType == SourceType.Picasa )
               availableCount = PhotoStackerController.GetImageManager().GetAvailableCachedCount();
            // For example, 500 available images are capped to 200, so the count is drawn from 10
            // to 200.
            if ( availableCount > 200 )
               availableCount = 200;
            // The upper bound is exclusive, hence the +1; for example, 50 available gives 10 to
            // 50. With 9 or fewer available the result is always 10.
            if ( availableCount < 9 )
               availableCount = 9;
            int pictureCount = rand.Next( 10, availableCount + 1 );    // includes 10 to availableCount
            arrangementSettings.PictureCount = pictureCount;

            if ( arrangementSettings.LayoutStyle == LayoutStyle.Tiled )
            {
               // Tiled layouts take their size from the count; scattered layouts use 100 to 240.
               arrangementSettings.PictureSize = ArrangementSettings.GetTiledPictureSizeFromCount( pictureCount );
            }
            else
            {
               arrangementSettings.PictureSize = rand.Next( 100, 241 );  // 100 to 240 (no 5 segments)
            }
               


            // No Zone Randomization
            int nZone = rand.Next( 0, 8 );   // Includes 0, excludes 8
            // 7 (one chance in eight) blocks the middle, 6 (one in eight) blocks all four edges,
            // and 0 to 5 (six in eight) leave the no-zone settings as a new ArrangementSettings
            // has them.
            if( nZone == 7 )
            {
               arrangementSettings.NoZoneSettings.BlockMiddle = true;
            }
            else if( nZone == 6 )
            {
               arrangementSettings.NoZoneSettings.BlockLeft = true;
               arrangementSettings.NoZoneSettings.BlockTop = true;
               arrangementSettings.NoZoneSettings.BlockRight = true;
               arrangementSettings.NoZoneSettings.BlockBottom = true;
            }

            // iTunes Cover Settings
            if( pictureSettings.SourceType == SourceType.iTunes )
            {
               // Half the time the CD case is included; when it is, empty cases are allowed one
               // time in three, so about one change in six allows empty cases.
               int cdCase = rand.Next( 0, 2 ); // Includes 0, excludes 2
               if( cdCase == 0 )
               {
                  pictureSettings.iTunesSourceSettings.IncludeCdCase = true;
                  int allowEmptyCases = rand.Next( 0, 3 );  // Includes 0, excludes 3
                  if( allowEmptyCases == 0 )
                  {
                     pictureSettings.iTunesSourceSettings.AllowEmptyCdCases = true;
                  }
                  else
                  {
                     pictureSettings.iTunesSourceSettings.AllowEmptyCdCases = false;
                  }
               }
               else
               {
                  pictureSettings.iTunesSourceSettings.IncludeCdCase = false;
               }
            }
         }

         // Generating the wallpaper
         m_Generator.Initialize( backgroundSettings, arrangementSettings, pictureSettings, null, false );
         // Initialize must come before Start; when the generator finishes, it raises
         // WorkCompleted, which is handled below.
         m_Generator.Start();

         // This flush runs right after the generator is started, not after it finishes; the
         // completion flush is handled separately by the WorkCompleted handler.
         MemoryManagement.FlushMemory();
      }

      /// <summary>
      /// Starts the timer.
      /// </summary>
      public void Start()
      {
         if ( this.timer != null )
         {
            this.timer.Start();
         }
      }

      /// <summary>
      /// Returns true only after a timer was built from settings and Start has enabled it.
      /// </summary>
      public bool IsRunning()
      {
         if ( this.timer == null )
            return false;

         return this.timer.Enabled;
      }

      /// <summary>
      /// Generator on work complete event handler
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      static private void Generator_WorkCompleted( object sender, EventArgs e )
      {
         // Call the memory flusher.
         MemoryManagement.FlushMemory();
      }
   }
}
