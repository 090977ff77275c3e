/*
 * Runs a controller vibration test window. Each frame, Update reads up to four gamepads, turns
 * each pad's trigger pressure into left and right motor strengths, lets the spacebar override
 * every pad to full strength, and sends the result to the pads. Update writes the per-pad arrays
 * padState, rumble, leftMotorTotal and rightMotorTotal, and Draw reads them to list each pad's
 * connection, rumbling flag and motor values. A click in the lower band of the window opens a web
 * page in the default browser, with a timer limiting how often that can happen. Exiting goes
 * through CleanUpExit, which stops the motors before the game closes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.Diagnostics;

namespace RumbleTest
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont font;
        Texture2D mivenorLogo;
        Rectangle logoRect;

        /// <summary>
        /// All per-pad arrays have four slots indexed by the PlayerIndex value, so index 0 is
        /// player one.
        /// </summary>
        GamePadState[] padState = new GamePadState[4];

        bool[] rumble = new bool[4];
        bool rumbleAll = false;
        /// <summary>
        /// These multipliers apply to trigger values, and they are also the full strength used
        /// while rumbleAll is on.
        /// </summary>
        float leftMotorScale = 1.0f;
        float rightMotorScale = 1.0f;
        /// <summary>
        /// Motor totals at or below this threshold count as idle and are forced to zero, so slight
        /// trigger noise does not start a motor.
        /// </summary>
        float smallFudge = 0.005f;
        float[] leftMotorTotal = new float[4];
        float[] rightMotorTotal = new float[4];
        /// <summary>
        /// spacebarDownOld holds the previous frame's key state, so the toggle flips once per press
        /// rather than on every frame the key is held.
        /// </summary>
        bool spacebarDownOld = false;
        bool spacebarDown = false;

        bool mouseClicked = false;
        bool mouseClickedOld = false;
        /// <summary>
        /// Milliseconds left before another click can open the browser. Update counts it down, and
        /// Draw shows a status message while it is above zero.
        /// </summary>
        float mouseOpenTimer = 0.0f;
        float mouseOpenTimeMax = 2000.0f;
        /// <summary>
        /// Clicks and hover only count when the mouse Y is greater than this row, which means lower
        /// on the screen.
        /// </summary>
        float mouseClickY = 500.0f;
        string urlStr = "www.samplestudio.example/rmpshkr.html";

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth= 1024;
            graphics.PreferredBackBufferHeight = 768;
            Content.RootDirectory = "Content";

            for ( int c = 0 ; c < padState.Length ; c++ )
            {
                padState[c] = new GamePadState();
            }

            IsMouseVisible = true;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {

            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("Chantilly");

            mivenorLogo = Content.Load<Texture2D>("mivenor_logo_small_200");
            // Places the logo 50 pixels in from the bottom-right corner of the back buffer, so a
            // 200 by 100 texture would sit at x 774, y 618.
            logoRect = new Rectangle(graphics.PreferredBackBufferWidth- mivenorLogo.Width - 50, graphics.PreferredBackBufferHeight - mivenorLogo.Height - 50,
                                        mivenorLogo.Width, mivenorLogo.Height );
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Sets both motors of every pad to zero before calling Exit, so no controller is left
        /// running at the strength Update last sent.
        /// </summary>
        public void CleanUpExit()
        {
            for ( int c = 0; c < padState.Length; c++)
            {
                GamePad.SetVibration((PlayerIndex)c, 0, 0);
            }

            Exit();
        }
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Back on player one only, not on any pad, exits the program.
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                CleanUpExit();
                return;
            }

            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                CleanUpExit();
                return;
            }

            int c;
            float leftTrigger;
            float rightTrigger;

            // Trigger values run from 0 to 1, so with scales of 1.0 a half-pulled right trigger
            // gives a right motor total of 0.5.
            for ( c = 0; c < padState.Length; c++)
            {
                padState[c] = GamePad.GetState((PlayerIndex)c);

                leftTrigger = padState[c].Triggers.Left;
                rightTrigger = padState[c].Triggers.Right;

                leftMotorTotal[c] = leftTrigger * leftMotorScale;
                rightMotorTotal[c] = rightTrigger * rightMotorScale;
            }


            spacebarDown = Keyboard.GetState().IsKeyDown(Keys.Space);
            // Acts only on the frame the key goes down. Turning the toggle off zeroes every total,
            // which also discards this frame's trigger values.
            if (spacebarDown && spacebarDownOld == false)
            {
                rumbleAll = !rumbleAll;

                if (rumbleAll == false)
                {
                    for (c = 0; c < padState.Length; c++)
                    {
                        leftMotorTotal[c] = 0.0f;
                        rightMotorTotal[c] = 0.0f;
                    }
                }

            }
            spacebarDownOld = spacebarDown;

            // While the toggle is on, full scale replaces the trigger-derived values on every pad
            // each frame, so the triggers have no effect.
            if (rumbleAll)
            {
                for (c = 0; c < padState.Length; c++)
                {
                    leftMotorTotal[c] =  leftMotorScale;
                    rightMotorTotal[c] =  rightMotorScale;
                }

            }

            for (c = 0; c < padState.Length; c++)
            {
                padState[c] = GamePad.GetState((PlayerIndex)c);
                // A trigger at 0.003 gives 0.003, which is below 0.005, so if both motors are that
                // low the pad is sent zero and marked not rumbling. A value of 0.5 on either motor
                // is sent as is.
                if ( leftMotorTotal[c] > smallFudge || rightMotorTotal[c] > smallFudge )
                {
                    rumble[c] = true;


                    GamePad.SetVibration((PlayerIndex)c, leftMotorTotal[c], rightMotorTotal[c]);

                }
                else
                {
                    leftMotorTotal[c] = 0.0f;
                    rightMotorTotal[c] = 0.0f;

                    rumble[c] = false;

                    // Sending zero on every idle frame stops a motor as soon as its trigger is
                    // released.
                    GamePad.SetVibration((PlayerIndex)c, 0, 0);


                }
            }

            mouseClicked = Mouse.GetState().LeftButton == ButtonState.Pressed;

            if ( Mouse.GetState().Y > mouseClickY )
            {
                // Needs a fresh press, an expired timer and a focused window, so holding the
                // button down or clicking while another window is active opens nothing.
                if ( mouseClicked && mouseClickedOld == false && mouseOpenTimer <= 0.0f && IsActive)
                {
                    Process.Start(new ProcessStartInfo("http://" + urlStr) { UseShellExecute = true });
                    mouseOpenTimer = mouseOpenTimeMax;
                }
            }

            // Runs every frame whether or not there was a click, so the timer keeps falling below
            // zero until the next open resets it to 2000.
            mouseOpenTimer -= gameTime.ElapsedGameTime.Milliseconds;

            mouseClickedOld = mouseClicked;


            base.Update(gameTime);
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            Vector2 pos = new Vector2(20.0f, 20.0f);
            Vector2 leftPos = new Vector2(650.0f, 0.0f);
            Vector2 rightPos = new Vector2(800.0f, 0.0f);

            spriteBatch.Begin();
            spriteBatch.DrawString(font, "Sample Studio RUMBLE TEST", pos, Color.White);
            spriteBatch.DrawString(font, "Windows PC Only", new Vector2(graphics.PreferredBackBufferWidth-200, pos.Y), Color.White, 0.0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0.0f );

            pos.X += 50.0f;
            pos.Y += 160;

            float smallScale = 0.55f;

            spriteBatch.DrawString(font, "Hold _RIGHT> or _LEFT_ Trigger on Controller to Rumble.", pos, Color.White, 0.0f, Vector2.Zero, smallScale, SpriteEffects.None, 0.0f);
            pos.Y += 30;
            spriteBatch.DrawString(font, "'RmpShkr's only register on RIGHT Trigger!", pos+new Vector2(30.0f,0.0f), Color.LightGray, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
            pos.Y += 50;

            spriteBatch.DrawString(font, "Toggle _SPACEBAR_ on Keyboard to Rumble all controllers.", pos, Color.White, 0.0f, Vector2.Zero, smallScale, SpriteEffects.None, 0.0f);
            pos.Y += 50;

            pos.X += 30;

            string s;

            // Each pad gets a row 50 pixels below the last, and its motor values share that row at
            // fixed columns. Disconnected pads are drawn in a different colour.
            for ( int c = 0; c < padState.Length; c++)
            {
                s = "Controller " + (c + 1) + ", " ;
                s += " Connected " + padState[c].IsConnected;
                s += ", Rumbling " + rumble[c];

                spriteBatch.DrawString(font, s, pos, padState[c].IsConnected ? Color.White : Color.Tomato, 0.0f, Vector2.Zero, smallScale, SpriteEffects.None, 0.0f);

                s = "Left " + leftMotorTotal[c];
                leftPos.Y = pos.Y;
                spriteBatch.DrawString(font, s, leftPos, padState[c].IsConnected ? Color.White : Color.Tomato, 0.0f, Vector2.Zero, smallScale, SpriteEffects.None, 0.0f);

                s = "Right " + rightMotorTotal[c];
                rightPos.Y = pos.Y;
                spriteBatch.DrawString(font, s, rightPos, padState[c].IsConnected ? Color.White : Color.Tomato, 0.0f, Vector2.Zero, smallScale, SpriteEffects.None, 0.0f);

                pos.Y += 50;
            }


            spriteBatch.Draw(mivenorLogo, logoRect, Color.White);

            smallScale = 0.5f;
            if ( mouseOpenTimer > 0 )
            {
                s = "Attemping to open browser for webpage.";
            }
            else
            {
                s = "Don't know about our Butt Rumble controllers? Visit to learn more!";
            }
            // Centres the text by subtracting half its measured size times the scale. For example,
            // a string measuring 600 pixels wide at scale 0.5 starts at 512 minus 150, which is x
            // 362.
            spriteBatch.DrawString(font, s, new Vector2(graphics.PreferredBackBufferWidth*0.5f, graphics.PreferredBackBufferHeight-50) - font.MeasureString(s)*0.5f*smallScale,
                    Mouse.GetState().Y > mouseClickY ? Color.White : Color.SlateGray, 0.0f, Vector2.Zero, smallScale, SpriteEffects.None, 0.0f);

            s = urlStr;
            spriteBatch.DrawString(font, s, new Vector2(graphics.PreferredBackBufferWidth*0.5f, graphics.PreferredBackBufferHeight-30) - font.MeasureString(s)*0.5f*smallScale,
                    Mouse.GetState().Y > mouseClickY ? Color.White : Color.SlateGray, 0.0f, Vector2.Zero, smallScale, SpriteEffects.None, 0.0f);


            spriteBatch.End();

            // Hovering over the click region draws the logo a second time with additive blending,
            // which brightens it as a highlight. This needs its own Begin and End because the
            // blend state differs.
            if ( Mouse.GetState().Y > mouseClickY )
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                spriteBatch.Draw(mivenorLogo, logoRect, Color.White);
                spriteBatch.End();
            }

            base.Draw(gameTime);
        }



    }
}
