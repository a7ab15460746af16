// Stand-in for the game: the two button types of its save menu, and the menu itself as the game builds it, on a
// canvas with one row per save file, the save button with its delete button to its right.
using System;
using UnityEngine;

namespace Il2Cpp
{
    public class FFSaveFileButton : MonoBehaviour
    {
        public int slotIndex;

        public FFSaveFileButton() { }

        public FFSaveFileButton(IntPtr pointer) : base(pointer) { }
    }

    public class FFDeleteSaveButton : MonoBehaviour
    {
        public FFDeleteSaveButton() { }

        public FFDeleteSaveButton(IntPtr pointer) : base(pointer) { }
    }

    public static class SaveMenu
    {
        private static GameObject _menu;

        /// <summary>
        /// Shows the menu with a row per save, from 200 pixels below the top of the screen, 100 pixels apart. On a
        /// canvas rendered by a camera, the rows stand in world units of 100 pixels each, in the camera's view.
        /// </summary>
        public static void Open(int rows, bool camera)
        {
            Close();
            _menu = new GameObject();
            Canvas canvas = _menu.AddComponent<Canvas>();
            float unit = camera ? 100f : 1f;
            for (int i = 0; i < rows; i++)
            {
                float y = Screen.height - 280f - i * 100f;
                Add<FFSaveFileButton>(new Rect(600f, y, 500f, 80f), unit).slotIndex = i;
                Add<FFDeleteSaveButton>(new Rect(1120f, y, 80f, 80f), unit);
            }
            if (camera)
            {
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = Add<Camera>(new Rect(), unit);
                canvas.worldCamera.position = new Vector3(Screen.width / 2f / unit, Screen.height / 2f / unit, -10f);
                canvas.worldCamera.orthographicSize = Screen.height / 2f / unit;
            }
        }

        public static void Close() { _menu?.SetActive(false); }

        private static T Add<T>(Rect pixels, float unit) where T : Component, new()
        {
            GameObject go = new GameObject();
            go.transform.SetParent(_menu.transform);
            ((RectTransform)go.transform).worldRect = new Rect(pixels.x / unit, pixels.y / unit, pixels.width / unit, pixels.height / unit);
            return go.AddComponent<T>();
        }
    }
}
