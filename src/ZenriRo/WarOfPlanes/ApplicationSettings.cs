/*
 * Sets graphics quality once from the CPU core count, then turns off vSync and caps the frame rate
 * at 30. Boot.StartGame calls Init before configs load. One core picks the lowest entry in
 * QualitySettings.names, two cores pick the middle entry, and any other count, including 4, picks
 * the last entry.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class ApplicationSettings
    {
        public static void Init()
        {
            SetApropriateQualityLevel();
            // With vSyncCount at 0, Unity honours targetFrameRate instead of syncing to the
            // display.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 30;
        }

        private static void SetApropriateQualityLevel()
        {
            var cores = SystemInfo.processorCount;
            Debug.Log("found CPU count:" + cores);
            switch (cores)
            {
                case 1:
                    SetLowestQuality();
                    break;
                case 2:
                    SetMediumQuality();
                    break;
                case 4:
                    SetMaximumQuality();
                    break;
                default:
                    SetMaximumQuality();
                    break;
            }
        }

        private static void SetLowestQuality()
        {
            var names = QualitySettings.names;
            var lowestLevelIndex = 0;
            // Passing true also applies expensive changes such as anti-aliasing right away.
            QualitySettings.SetQualityLevel(lowestLevelIndex, true);
            Debug.Log("Set lowest quality: " + names[lowestLevelIndex]);
        }


        private static void SetMediumQuality()
        {
            var names = QualitySettings.names;
            // Integer truncation of half the count: 6 levels give index 3, and 5 levels give 2.5,
            // which becomes 2.
            var midLevelIndex = (int)(names.Length / 2f);
            QualitySettings.SetQualityLevel(midLevelIndex, true);
            Debug.Log("Set medium quality: " + names[midLevelIndex]);
        }

        private static void SetMaximumQuality()
        {
            var names = QualitySettings.names;
            var lastLevelIndex = names.Length - 1;
            QualitySettings.SetQualityLevel(lastLevelIndex, true);
            Debug.Log("Set maximum quality: " + names[lastLevelIndex]);
        }
    }
}
