// Stands in for the Unity engine: the application, its input, time and resources. What a player
// would ask of the operating system (a window, a browser, quitting) is only recorded here.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self,
    }

    public enum KeyCode
    {
        Escape,
        Alpha1,
        Alpha2,
        Alpha3,
        E,
        Q,
    }

    public static class Application
    {
        /// <summary>
        /// The folder that holds Resources/; the player sets it.
        /// </summary>
        public static string dataPath = "Assets";
        public static int targetFrameRate = -1;

        public static string openedURL;
        public static bool quitRequested;

        public static void OpenURL(string url)
        {
            openedURL = url;
        }

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class Screen
    {
        public static int width;
        public static int height;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Seconds that the current frame stands for; the player sets it.
        /// </summary>
        public static float deltaTime;
    }

    /// <summary>
    /// The state of one frame, set by the player or a test before the frame and cleared by
    /// EndFrame after it: held keys and buttons stay, presses, releases and scrolling do not.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;
        public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
        public static readonly HashSet<int> buttonsPressed = new HashSet<int>();
        public static readonly HashSet<int> buttonsReleased = new HashSet<int>();

        public static bool GetKey(KeyCode key)
        {
            return keysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysPressed.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return buttonsPressed.Contains(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return buttonsReleased.Contains(button);
        }

        public static void EndFrame()
        {
            keysPressed.Clear();
            buttonsPressed.Clear();
            buttonsReleased.Clear();
            mouseScrollDelta = new Vector2(0, 0);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The file named name, with any extension, in the data folder's Resources/, as a texture;
        /// null when there is none.
        /// </summary>
        public static Object Load(string name)
        {
            string folder = Path.Combine(Application.dataPath, "Resources");
            if (!Directory.Exists(folder) || Directory.GetFiles(folder, name + ".*").Length == 0)
            {
                return null;
            }
            Texture2D texture = new Texture2D(0, 0);
            texture.name = name;
            return texture;
        }
    }
}
