using System;

namespace THISGAME
{
#if WINDOWS || XBOX
    static class Program
    {

        static void Main(string[] args)
        {
            Sasquatch.helpers.GameConstants.IsFullScreen = false;
            Sasquatch.helpers.GameConstants.BackBufferW = 1280;
            Sasquatch.helpers.GameConstants.BackBufferH = 720;
            Sasquatch.helpers.GameConstants.ScreenScaleX = 1f;
            Sasquatch.helpers.GameConstants.ScreenScaleY = 1f;
            Sasquatch.helpers.GameConstants.ScreenW = 1280;
            Sasquatch.helpers.GameConstants.ScreenH = 720;
            Sasquatch.helpers.GameConstants.FPS = 60;

            if (System.Diagnostics.Debugger.IsAttached)
            {
                using (theNoButtonGame game = new theNoButtonGame())
                {
                    game.Run();
                }
            }
            else
            {
                try
                {
                    using (theNoButtonGame game = new theNoButtonGame())
                    {
                        game.Run();
                    }
                }
                catch (Exception e)
                {

                    using (ExceptionGame game = new ExceptionGame(e))
                    {
                        game.Run();
                    }
                }
            }
        }
    }
#endif
}
