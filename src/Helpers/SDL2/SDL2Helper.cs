/*
 * Starts SDL's game controller subsystem once, creates the shared SDL2Controllers instance, and
 * pumps SDL's event queue into it. Initialize must succeed before DoMessageLoop has anything to
 * poll, and Shutdown disposes the controllers and quits SDL.
 */
using SDL2Binding;
using System;

namespace Shared.Helpers.SDL2
{
    public static class SDL2Helper
    {
        public static bool Initialized { get; private set; } = false;
        public static SDL2Controllers Controllers { get; private set; }

        /// <summary>
        /// Holds SDL_Init's return code; it is 0 both before initialization and after success, and
        /// Shutdown and DoMessageLoop run only while it is 0.
        /// </summary>
        private static int m_SDLInitCode = 0;

        /// <summary>
        /// Any exception from InitSDL or the constructor is logged, and false is returned; if
        /// InitSDL throws, Controllers stays unset.
        /// </summary>
        public static bool Initialize()
        {
            try
            {
                InitSDL();

                Controllers = new SDL2Controllers();

                Initialized = true;
                return true;
            }
            catch (Exception e)
            {
                LogHelper.Write(ELogLevel.Error, "Failed to initialize SDL for reason: {0}", e.Message);
            }

            Initialized = false;
            return false;
        }

        public static void Shutdown()
        {
            if (m_SDLInitCode != 0)
                return;

            Controllers?.Dispose();
            SDL.SDL_Quit();
            m_SDLInitCode = 0;
        }

        public static void DoMessageLoop()
        {
            if (m_SDLInitCode != 0)
                return;

            SDL.SDL_Event evt = new SDL.SDL_Event();

            // Each call drains every queued event before returning; events that arrive later wait
            // for the next call.
            while (SDL.SDL_PollEvent(ref evt) != 0)
                ProcessEvent(evt);
        }

        private static void InitSDL()
        {
            // Refuses to start a second time once the game controller subsystem is already up.
            if (SDL.SDL_WasInit(SDL.SDL_InitFlags.SDL_INIT_GAMECONTROLLER) != 0)
                throw new Exception("Controller initializes SDL and is therefore a singleton class but it has been instantiated twice.");

            m_SDLInitCode = SDL.SDL_Init(SDL.SDL_InitFlags.SDL_INIT_GAMECONTROLLER);
            if (m_SDLInitCode != 0)
                throw new Exception($"SDL initialization failed with error code {m_SDLInitCode}");
        }

        private static void ProcessEvent(SDL.SDL_Event sdlEvent)
        {
            // Events that the controllers do not handle are dropped here.
            if (Controllers?.ProcessEvent(sdlEvent) == true)
                return;
        }
    }
}
