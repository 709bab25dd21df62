/*
 * Plays a sprite-sheet animation on a raw image by moving its UV rect across a grid of frames.
 * Initialize loads the coin sprite sheet as an 8×8 grid with 61 frames, timed at 60 frames per
 * second. Update advances the frame index while playing and counts completed loops. Play, Stop and
 * StopAfterLoop control playback.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Career
{
    public class AnimatedIconView : UIRawImage
    {
        private int columns;
        private int rows;

        private float uvFrameWidth;
        private float uvFrameHeight;

        private int frameCount;
        private bool isTimeBased = false;
        private float fps;
        /// <summary>
        /// Kept as a float so time-based playback can advance by fractions of a frame; it is cast
        /// to int when picking the UV cell.
        /// </summary>
        private float currentIndex;
        private bool isPlaying;
        private int loopCounter;

        protected override void Update()
        {
            base.Update();
            if (isPlaying)
            {
                if (isTimeBased)
                {
                    // fps / (1 / deltaTime) equals fps × deltaTime, so 60 fps at a 1/30 s frame
                    // adds 2 frames; without time basing it adds one frame per Update.
                    currentIndex += fps / (1 / Time.deltaTime);
                }
                else
                {
                    currentIndex++;
                }

                // Wrapping keeps the fractional remainder, and each wrap ends one loop. Playback
                // stops only when the counter hits exactly zero, so Play(0) or a negative count
                // keeps looping.
                if (currentIndex >= frameCount)
                {
                    currentIndex -= frameCount;
                    loopCounter--;
                    if (loopCounter == 0) isPlaying = false;
                }

                SetUV((int) currentIndex);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            Setup("Images/Career/SydenorCoinsSpritesheet", 8, 8, 61, true, 60f);
        }

        private void Setup(string texturePath, int columns, int rows, int frameCount = 0, bool isTimeBased = false,
            float fps = 30f)
        {
            this.columns = columns;
            this.rows = rows;

            uvFrameWidth = 1.0f / columns;
            uvFrameHeight = 1.0f / rows;

            // A frameCount of 0 or less means every cell in the grid, 8 × 8 = 64 here; the coin
            // sheet passes 61.
            this.frameCount = frameCount > 0 ? frameCount : rows * columns;

            Texture = Resources.Load<Texture2D>(texturePath);

            this.isTimeBased = isTimeBased;
            this.fps = fps;

            SetUV(0);
        }

        private void SetUV(int index)
        {
            // Frames run row-major from the top left. Index 10 in 8 columns is row 1, column 2,
            // which after inversion is UV origin (0.25, 0.75) with a size of 0.125 × 0.125.
            int row = index / columns;
            int column = index - row * columns;

            // Invert Y axis, to put 0 frame at the top
            row = rows - 1 - row;

            UvRect = new Rect(uvFrameWidth * column, uvFrameHeight * row, uvFrameWidth, uvFrameHeight);
        }

        /// <summary>
        /// loops is the number of full passes before playback stops; playback resumes from
        /// currentIndex rather than restarting at frame 0.
        /// </summary>
        public void Play(int loops = 1)
        {
            loopCounter = loops;
            isPlaying = true;
        }

        public void Stop(bool reset = true)
        {
            isPlaying = false;
            if (reset)
            {
                currentIndex = 0;
                SetUV((int) currentIndex);
            }
        }

        /// <summary>
        /// Lets the current pass finish: the next wrap drops the counter to zero and stops
        /// playback.
        /// </summary>
        public void StopAfterLoop()
        {
            loopCounter = 1;
        }
    }
}
