/*
 * Runs a controller-vibration toy as an XNA game. Update reads the gamepads each frame and moves
 * through a splash screen, a main menu, the massage mode and a hidden shooter mode, and Draw
 * renders whichever screen those flags select. In the massage mode, bumpers, triggers and sticks
 * set targetSpeed and targetPower, the live speed and power chase those targets, and a countdown
 * timer toggles the motors of the primary pad and any joined pads in the chosen VibrationPattern.
 * The skinned bust, or once unlocked the player's avatar, is animated by an AnimationPlayer and
 * shaded with the same speed and power values. Button presses are found by comparing live pad
 * states with lastState snapshots that Update overwrites after reading input, and trial mode caps
 * levels, locks patterns and periodically raises a buy screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SkinnedModel;
using System.Xml.Serialization;

namespace ZombieMassager
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Set to this instance in the constructor; being public and static, it can be reached
        /// without holding a reference to the game.
        /// </summary>
        public static Game1 game;
        Model bust;
        Model debug;
        /// <summary>
        /// World-space offset of the bust; Update folds it into the transform it passes to
        /// zombieAnimation each frame.
        /// </summary>
        public Vector3 zombiePos = new Vector3(0.15f, -0.4f, 0);
        Texture2D zombieDiffuse;
        Effect effect;
        /// <summary>
        /// Camera matrices built in LoadContent; Draw feeds them to the zombie effect and to the
        /// avatar renderer.
        /// </summary>
        public Matrix View, Proj;
        Matrix[] boneTransforms;
        /// <summary>
        /// Rest-pose translations of bust bones 3 to 11, with Y and Z exchanged by swapY.
        /// </summary>
        Vector3[] bonePositions;
        /// <summary>
        /// Sized to the bust's full bone count, but LoadContent fills only the first nine entries
        /// with inverted bone transforms.
        /// </summary>
        Matrix[] invBindPos;
        Texture2D background;
        Texture2D speedTex;
        Texture2D powerTex;
        Texture2D bloodBot;
        Texture2D bloodFill;
        Texture2D bloodTop;
        Texture2D speedManualTex;
        Texture2D powerManualTex;
        SpriteFont font;
        Texture2D logo;
        /// <summary>
        /// Splash logo angle in radians; Update random-walks it and pulls it back once it passes
        /// 0.4 either way.
        /// </summary>
        float logoRot = 0;
        Texture2D buyScreen;
        bool showBuyScreen = false;
        Texture2D locked;
        SoundEffect button;
        Texture2D pressStart;
        Texture2D selectedTex;
        /// <summary>
        /// Tilt of the speed and power tube sprites; Update sets them to -0.3 and 0.3 each frame,
        /// and Draw builds the tube transforms from them.
        /// </summary>
        float speedRot, speedRotTime;
        float powerRot, powerRotTime;
        /// <summary>
        /// Together with showSplash and showBuyScreen, decides which branch Update runs and which
        /// screen Draw shows.
        /// </summary>
        bool showMenu = true;

        /// <summary>
        /// Pattern icons in the order LoadContent adds them; Draw picks one with
        /// motorState[(int)pattern].
        /// </summary>
        List<Texture2D> motorState = new List<Texture2D>();
        /// <summary>
        /// Extra pads that joined with Start or A; each vibration call made on the primary pad is
        /// repeated for every pad in this list.
        /// </summary>
        List<PlayerIndex> otherControllers = new List<PlayerIndex>();
        /// <summary>
        /// speed and power are the live levels that drive vibration and the tube gauges; the target
        /// values are what input changes on a 0 to 10 scale, and the live values chase them.
        /// </summary>
        public float speed, targetSpeed;
        public float power, targetPower;
        /// <summary>
        /// Primary pad. The splash loop sets it to each pad in turn and returns as soon as one
        /// presses Start or A, so it keeps that pad.
        /// </summary>
        PlayerIndex index;

        /// <summary>
        /// timer counts down to the next motor toggle; vibOn records which half of the on/off cycle
        /// is current.
        /// </summary>
        float timer;
        bool vibOn;
        public VibrationPattern pattern;

        /// <summary>
        /// Animates the skinned bust and supplies the collision volumes, skin transforms, impact
        /// response and shader inputs that Update and Draw use.
        /// </summary>
        AnimationPlayer zombieAnimation;
        /// <summary>
        /// Screen anchors for the avatar/zombie toggle hint and the back hint.
        /// </summary>
        Vector2 usePos = new Vector2(1040, 625);
        Vector2 backPos = new Vector2(130, 625);

        /// <summary>
        /// Index of the next expected step in the hidden button sequence; reset after three seconds
        /// without progress.
        /// </summary>
        int codePos = 0;
        /// <summary>
        /// Two parallel ten-step sequences, D-pad directions in one and left-stick directions in
        /// the other, both ending in B then A, so either input style advances the same step.
        /// </summary>
        List<Buttons> codeButtons = new List<Buttons>();
        List<Buttons> codeStickButtons = new List<Buttons>();
        /// <summary>
        /// One snapshot per pad from the end of the previous frame, indexed by (int)PlayerIndex;
        /// justPressed compares the live state against it.
        /// </summary>
        List<GamePadState> lastState = new List<GamePadState>();
        bool oneController = true;
        SoundEffect rainbowMean;

        /// <summary>
        /// Seconds since the last correct sequence step.
        /// </summary>
        float codeTimer = 0;

      
        /// <summary>
        /// In shooter mode a reticle fires beams at the bust and each hit makes the pads buzz.
        /// </summary>
        public bool zombieShooterMode = false;
        /// <summary>
        /// Beams in flight; each is removed when it hits the bust.
        /// </summary>
        List<Rainbow> rainbows = new List<Rainbow>();
        
        List<SoundEffect> moans = new List<SoundEffect>();
        Texture2D retical;
        Vector2 reticalPos = new Vector2(640, 360);
        
        /// <summary>
        /// Used by the Manual pattern only: whether the left or right trigger is held, which gates
        /// the matching motor.
        /// </summary>
        public bool manualRightOn = false;
        public bool manualLeftOn = false;

        AvatarRenderer avatarRenderer;
        AvatarDescription avatarDescription;
        AvatarAnimation avatarAnimation;
        AvatarExpression avatarExpression;
        Matrix[] avatarBones;
        /// <summary>
        /// Seconds spent waiting for the user's avatar; after three a random avatar is used
        /// instead. Reset to zero on each frame that reaches the main mode.
        /// </summary>
        float timeSinceFirstLoad = 0f;

        bool showSplash = true;

        // New stuff
        public bool useAvatar = false;
        /// <summary>
        /// Selected menu row: 0 start, 1 buy, 2 share, 3 quit. Outside trial mode row 1 is skipped
        /// during navigation.
        /// </summary>
        int menuItem = 0;
        Texture2D menuBG;
        Texture2D startN, startD;
        Texture2D buyN, buyD;
        Texture2D shareN, shareD, shareNTrial, shareDTrial;
        Texture2D quitN, quitD;
        Texture2D back;
        Texture2D massageAll, massageOne;

        Texture2D useZombieTexture;
        Texture2D useAvatarTexture;
        Texture2D useAvatarLockedTexture;
        Texture2D pressStartToJoin;

        readonly XmlSerializer serializer = new XmlSerializer(typeof(ZombieData));

        /// <summary>
        /// Unlocks the avatar option; set when the game is not in trial mode or after the share row
        /// is chosen.
        /// </summary>
        public bool allowAvatars = false;

        /// <summary>
        /// Trial-mode seconds counted toward the next buy screen.
        /// </summary>
        float lastTime = 0;


        /// <summary>
        /// Fixes a 1280x720 multisampled back buffer and registers the gamer-services component
        /// that the Guide and Gamer calls in Update rely on. It also builds the hidden sequence:
        /// up, up, down, down, left, right, left, right, B, A.
        /// </summary>
        public Game1()
        {
            game = this;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferMultiSampling = true;
            graphics.ApplyChanges();
            Components.Add(new GamerServicesComponent(this));
            Content.RootDirectory = "Content";

            codeButtons.Add(Buttons.DPadUp);
            codeButtons.Add(Buttons.DPadUp);
            codeButtons.Add(Buttons.DPadDown);
            codeButtons.Add(Buttons.DPadDown);
            codeButtons.Add(Buttons.DPadLeft);
            codeButtons.Add(Buttons.DPadRight);
            codeButtons.Add(Buttons.DPadLeft);
            codeButtons.Add(Buttons.DPadRight);
            codeButtons.Add(Buttons.B);
            codeButtons.Add(Buttons.A);
            
            codeStickButtons.Add(Buttons.LeftThumbstickUp);
            codeStickButtons.Add(Buttons.LeftThumbstickUp);
            codeStickButtons.Add(Buttons.LeftThumbstickDown);
            codeStickButtons.Add(Buttons.LeftThumbstickDown);
            codeStickButtons.Add(Buttons.LeftThumbstickLeft);
            codeStickButtons.Add(Buttons.LeftThumbstickRight);
            codeStickButtons.Add(Buttons.LeftThumbstickLeft);
            codeStickButtons.Add(Buttons.LeftThumbstickRight);
            codeStickButtons.Add(Buttons.B);
            codeStickButtons.Add(Buttons.A);

        }

        /// <summary>
        /// Seeds one snapshot per pad, so lastState already holds four entries before justPressed
        /// indexes it by PlayerIndex.
        /// </summary>
        protected override void Initialize()
        {
            for (int i = 0; i < 4; i++)
            {
                lastState.Add(GamePad.GetState((PlayerIndex)i));
            }
            base.Initialize();
        }

        /// <summary>
        /// Called each frame while avatar mode waits for a renderer. The signed-in player's avatar
        /// is tried first, and a random avatar stands in only once timeSinceFirstLoad passes three
        /// seconds of failed tries.
        /// </summary>
        void LoadAvatar(GameTime gameTime)
        {
            bool success = TryToLoadUserAvatar();
            
            if (!success && timeSinceFirstLoad > 3)
            {
                LoadRandomAvatar();
            }
        }

        /// <summary>
        /// Tries to load the avatar of the local player.
        /// </summary>
        bool TryToLoadUserAvatar()
        {
            // Each attempt disposes the previous renderer first, so repeated retries do not pile
            // up renderers.
            UnloadAvatar();

            // Gamer.SignedInGamers[index] obtains an object representing
            // the chosen player on the local machine, if they are signed in.
            if (Gamer.SignedInGamers[index] != null)
            {
                // Construct an AvatarRenderer from the users local description.
                avatarDescription = Gamer.SignedInGamers[index].Avatar;

                // An invalid description falls back to a random avatar, and the method still
                // returns true because a signed-in gamer was found.
                if (avatarDescription.IsValid)
                {
                    avatarRenderer = new AvatarRenderer(avatarDescription);
                    avatarRenderer.Projection = Proj;
                }
                else
                {
                    LoadRandomAvatar();
                }
                // Both branches above leave avatarRenderer set, so the light direction applies to
                // whichever renderer was built.
                avatarRenderer.LightDirection = new Vector3(0, 0, 1);

                return true;
            }

            // We were unable to access the users local avatar.
            return false;
        }

        /// <summary>
        /// Loads a pseudorandom avatar.
        /// </summary>
        void LoadRandomAvatar()
        {
            // Disposes any old renderer first, so only one renderer exists at a time.
            UnloadAvatar();
            avatarDescription = AvatarDescription.CreateRandom();
            avatarRenderer = new AvatarRenderer(avatarDescription);
            avatarRenderer.Projection = Proj;
        }

        /// <summary>
        /// Discards any current avatar data.
        /// </summary>
        void UnloadAvatar()
        {
            // The null check lets this be called repeatedly, including before any avatar has
            // loaded.
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // The bust's Tag carries the skinning data that the AnimationPlayer needs; the null
            // check further down rejects models without it.
            bust = Content.Load<Model>("zombieBust");
            SkinningData skinningData = bust.Tag as SkinningData;

            zombieDiffuse = Content.Load<Texture2D>("zombie");
            
            effect = Content.Load<Effect>("ZombieEffect");
            background = Content.Load<Texture2D>("background");
            speedTex = Content.Load<Texture2D>("speedTube");
            powerTex = Content.Load<Texture2D>("powerTube");
            speedManualTex = Content.Load<Texture2D>("speedTubeManual");
            powerManualTex = Content.Load<Texture2D>("powerTubeManual");
            bloodBot = Content.Load<Texture2D>("bloodBottom");
            bloodFill = Content.Load<Texture2D>("bloodFill");
            bloodTop = Content.Load<Texture2D>("bloodTop");
            pressStartToJoin = Content.Load<Texture2D>("pressStartJoin");

            debug = Content.Load<Model>("debugSphere");
            // The debug sphere is switched to the custom effect, like the bust meshes below, so it
            // renders with the parameters Draw sets on that effect.
            debug.Meshes[0].MeshParts[0].Effect = effect;
            font = Content.Load<SpriteFont>("MainFont");

            // This order has to match the VibrationPattern values, because Draw chooses the icon
            // with motorState[(int)pattern].
            motorState.Add(Content.Load<Texture2D>("bothMotors"));
            motorState.Add(Content.Load<Texture2D>("leftMotor"));
            motorState.Add(Content.Load<Texture2D>("rightMotor"));
            motorState.Add(Content.Load<Texture2D>("alternate"));
            motorState.Add(Content.Load<Texture2D>("manualControl"));

            useAvatarTexture = Content.Load<Texture2D>("useAvatar");
            useAvatarLockedTexture = Content.Load<Texture2D>("useAvatarLocked");
            useZombieTexture = Content.Load<Texture2D>("useZombie");

            logo = Content.Load<Texture2D>("logo");
            logoRot = 0;
            locked = Content.Load<Texture2D>("locked");

            button = Content.Load<SoundEffect>("heartbeat");

            back = Content.Load<Texture2D>("back");
            massageOne = Content.Load<Texture2D>("vibrateOne");
            massageAll = Content.Load<Texture2D>("vibrateAll");

            // Nine slots, one per tracked bone.
            boneTransforms = new Matrix[9];
            bonePositions = new Vector3[9];
            invBindPos = new Matrix[bust.Bones.Count];

            
            // The loop bound is boneTransforms.Length, which is nine, so only invBindPos[0..8]
            // receive inverted rest transforms, and the bust has to have at least nine bones.
            for (int i = 0; i < boneTransforms.Length; i++)
            {
                boneTransforms[i] = Matrix.Identity;
                invBindPos[i] = Matrix.Invert(bust.Bones[i].Transform);
            }

            // Fails before the AnimationPlayer is built if the bust has no skinning data.
            if (skinningData == null)
                throw new InvalidOperationException
                    ("This model does not contain a SkinningData tag.");

            zombieAnimation = new AnimationPlayer(skinningData);

            // Bones 3 to 11 map onto bonePositions[0..8], so the model has to have at least twelve
            // bones.
            bonePositions[0] = bust.Bones[3].Transform.Translation;
            bonePositions[1] = bust.Bones[4].Transform.Translation;
            bonePositions[2] = bust.Bones[5].Transform.Translation;
            bonePositions[3] = bust.Bones[6].Transform.Translation;
            bonePositions[4] = bust.Bones[7].Transform.Translation;
            bonePositions[5] = bust.Bones[8].Transform.Translation;
            bonePositions[6] = bust.Bones[9].Transform.Translation;
            bonePositions[7] = bust.Bones[10].Transform.Translation;
            bonePositions[8] = bust.Bones[11].Transform.Translation;
            for (int i = 0; i < bonePositions.Length; i++)
            {
                swapY(ref bonePositions[i]);
            }
            // Part 0 of every bust mesh is given the custom effect that Draw configures.
            for (int i = 0; i < bust.Meshes.Count; i++)
            {
                bust.Meshes[i].MeshParts[0].Effect = effect;
            }

            // Camera sits at z = 2 and looks toward (0, 0, 1), so it faces down -Z toward the area
            // where the bust sits; Y is up.
            View = Matrix.CreateLookAt(new Vector3(0, 0, 2), Vector3.UnitZ, Vector3.UnitY);
            // 0.78 rad is about a 45 degree vertical field of view; 16:9 matches the 1280x720 back
            // buffer; near plane 0.01, far plane 100.
            Proj = Matrix.CreatePerspectiveFieldOfView(0.78f, 16.0f / 9.0f, 0.01f, 100);

           
            // The avatar starts on the Celebrate animation with an angry face; Update switches the
            // face to neutral while the massage is idle.
            avatarAnimation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
            avatarExpression = new AvatarExpression();

            avatarExpression.LeftEye = AvatarEye.Angry;
            avatarExpression.RightEye = AvatarEye.Angry;
            avatarExpression.RightEyebrow = AvatarEyebrow.Angry;
            avatarExpression.LeftEyebrow = AvatarEyebrow.Angry;
            avatarExpression.Mouth = AvatarMouth.Angry;

            

            // The AvatarAnimation provides us with standard AvatarBoneIndex and
            // AvatarExpressionIndex enumerations. However, different avatar models are
            // free to contain more bones and expressions, so we need to access and pass
            // the raw bone and expression arrays instead of just using the index enums
            // directly.
            avatarBones = new Matrix[avatarAnimation.BoneTransforms.Count];

            // Holds the initial pose; Update copies the animation's bones in again each frame
            // before overriding three of them.
            for (int i = 0; i < avatarBones.Length; i++)
            {
                avatarBones[i] = avatarAnimation.BoneTransforms[i];
            }

            menuBG = Content.Load<Texture2D>("mainMenuBG");
            startN = Content.Load<Texture2D>("start_n");
            startD = Content.Load<Texture2D>("start_d");
            buyN = Content.Load<Texture2D>("buy_n");
            buyD = Content.Load<Texture2D>("buy_d");
            shareN = Content.Load<Texture2D>("share_n");
            shareNTrial = Content.Load<Texture2D>("shareTrial_N");
            shareD = Content.Load<Texture2D>("share_d");
            shareDTrial = Content.Load<Texture2D>("shareTrial_d");
            quitN = Content.Load<Texture2D>("quit_n");
            quitD = Content.Load<Texture2D>("quit_d");
            pressStart = Content.Load<Texture2D>("pressStart");
            buyScreen = Content.Load<Texture2D>("buyScreen");
            selectedTex = Content.Load<Texture2D>("selected");
            rainbowMean = Content.Load<SoundEffect>("meaning");
            retical = Content.Load<Texture2D>("retical");
            // Loads moan0 to moan5; shooter-mode hits and startup each pick one at random.
            for(int i = 0; i < 6; i ++) {
                moans.Add(Content.Load<SoundEffect>("moan" + i)); 
            }
            // One random moan plays as soon as loading finishes.
            moans[random.Next(moans.Count)].Play();
           


        } 

        /// <summary>
        /// Exchanges the Y and Z components in place; for example (1, 2, 3) becomes (1, 3, 2).
        /// </summary>
        void swapY(ref Vector3 v)
        {
            float yTemp = v.Y;
            v.Y = v.Z;
            v.Z = yTemp;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        
        /// <summary>
        /// True only on the frame a button goes from up to down: the live state has to be down and
        /// the previous frame's lastState snapshot up. Update overwrites lastState after handling
        /// input, so without that refresh a held button would keep reporting true.
        /// </summary>
        bool justPressed(Buttons b, PlayerIndex idx)
        {
            GamePadState newState = GamePad.GetState(idx);
            if(newState.IsButtonDown(b))
            {
                return lastState[(int)idx].IsButtonUp(b);
            }
            return false;

        }
        /// <summary>
        /// Stops the motors on the primary pad and on every joined pad when the game exits.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            GamePad.SetVibration(index, 0, 0);
            for (int i = 0; i < otherControllers.Count; i++)
            {
                GamePad.SetVibration(otherControllers[i], 0, 0);
            }
            base.OnExiting(sender, args);
        }
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The full version unlocks avatars on every frame; in trial mode only the share row
            // sets allowAvatars.
            if(!Guide.IsTrialMode)
            {
                allowAvatars = true;
            }

            // A opens the marketplace and B dismisses the prompt. Either choice refreshes
            // lastState and ends the frame, so the same press is not read again as a menu or
            // pattern action. With no choice made, the frame carries on into the rest of Update.
            if (showBuyScreen)
            {
                if(justPressed(Buttons.A, index))
                {
                    button.Play();
                    showBuyScreen = false;
                    //buy game
                    try
                    {
                        // If ShowMarketplace throws, a warning box is shown, but only if the Guide
                        // is not already on screen.
                        Guide.ShowMarketplace(index);
                    }
                    catch (Exception)
                    {
                        if (!Guide.IsVisible)
                        {
                            List<string> ok = new List<string>();
                            ok.Add("Ok");
                            Guide.BeginShowMessageBox("Cant buy :(", "Looks like you can't buy games with the current account", ok, 0, MessageBoxIcon.Warning, null, null);
                        }
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        lastState[i] = GamePad.GetState((PlayerIndex)i);
                    }
                    return;
                }
                if (justPressed(Buttons.B, index))
                {
                    button.Play();
                    showBuyScreen = false;
                    //don't buy
                    for (int i = 0; i < 4; i++)
                    {
                        lastState[i] = GamePad.GetState((PlayerIndex)i);
                    }
                    return;
                }
            }

            // The first pad to press Start or A is left in index as the primary pad, the splash
            // closes and the menu opens.
            if (showSplash)
            {
                for (int i = 0; i < 4; i++)
                {
                    index = (PlayerIndex)i;
                    if (justPressed(Buttons.Start, index) || justPressed(Buttons.A, index))
                    {
                        button.Play();
                        showSplash = false;
                        showMenu = true;
                        base.Update(gameTime);
                        for (int j = 0; j < 4; j++)
                        {
                            lastState[j] = GamePad.GetState((PlayerIndex)j);
                        }
                        return;
                    }
                }
                
                
                // Logo wobble: a random 0 to 99 maps to a rate between -1 and 0.98 rad/s, scaled
                // by the frame time. For example, a draw of 75 at 1/60 s adds (1.5 - 1) / 60,
                // about 0.008 rad.
                float rdm = random.Next(100);
                rdm = (rdm * 0.02f - 1) * (float)gameTime.ElapsedGameTime.TotalSeconds;
                logoRot += rdm;
                // Beyond 0.4 rad either way the angle is clamped and nudged back by twice the
                // step; for example 0.41 with a step of 0.01 becomes 0.4 - 0.02 = 0.38.
                if (Math.Abs(logoRot) > 0.4)
                {
                    logoRot = 0.4f * Math.Sign(logoRot) - rdm * 2;
                }


                base.Update(gameTime);
                return;
            }

            // While avatar mode waits for a renderer, the rest of Update is skipped and loading is
            // retried on each frame.
            if (useAvatar && allowAvatars && avatarRenderer == null)
            {
                timeSinceFirstLoad += (float)gameTime.ElapsedGameTime.TotalSeconds;
                LoadAvatar(gameTime);
                base.Update(gameTime);


                for (int i = 0; i < 4; i++)
                {
                    lastState[i] = GamePad.GetState((PlayerIndex)i);
                }
                return;
            }

            // B returns to the splash, the D-pad or left stick moves the selection, and A
            // activates it. Motors are forced off for as long as the menu is open.
            if (showMenu)
            {
                if(justPressed(Buttons.B, index))
                {
                    button.Play();
                    showSplash = true;
                }
                GamePad.SetVibration(index, 0, 0);
                for (int i = 0; i < otherControllers.Count; i++)
                {
                    GamePad.SetVibration(otherControllers[i], 0, 0);
                }

                int oldItem = menuItem;

                if (justPressed(Buttons.DPadDown, index))
                {
                    menuItem++;
                }
                else if (justPressed(Buttons.DPadUp, index))
                {
                    menuItem--;
                }

                if (justPressed(Buttons.LeftThumbstickDown, index))
                {
                    menuItem++;
                }
                else if (justPressed(Buttons.LeftThumbstickUp, index))
                {
                    menuItem--;
                }
                // Outside trial mode the buy row is hidden, so landing on 1 moves one more step in
                // the same direction: going down from 0 gives 1 and then 2, and going up from 2
                // gives 1 and then 0.
                if(menuItem == 1 && !Guide.IsTrialMode)
                {
                    menuItem += menuItem - oldItem;
                }
                // Wraps both ways over rows 0 to 3; for example, going down from 3 gives 4, which
                // becomes 0.
                if (menuItem > 3)
                {
                    menuItem = 0;
                }
                else if (menuItem < 0)
                {
                    menuItem = 3;
                }

                if (justPressed(Buttons.A, index))
                {
                    button.Play();
                    if (menuItem == 0)
                    {
                        showMenu = false;
                    }
                    else if (menuItem == 1)
                    {
                        // Same marketplace fallback as on the buy screen, but without the Guide
                        // visibility check.
                        try
                        {
                            Guide.ShowMarketplace(index);
                        }
                        catch (Exception)
                        {
                            List<string> ok = new List<string>();
                            ok.Add("Ok");
                            Guide.BeginShowMessageBox("Cant buy :(", "Looks like you can't buy games with the current account", ok, 0, MessageBoxIcon.Warning, null, null);
                        }
                    }
                    else if (menuItem == 2)
                    {
                        // Opens a message to the primary gamer's friends, and any exception raised
                        // there is caught. allowAvatars is set afterwards whether or not the
                        // message worked, so choosing this row always unlocks avatars.
                        try
                        {
                            Guide.ShowComposeMessage(index, "Guys, check out this ridiculously stupid XBLIG app - Avatar Zombie Massager Extreme!", Gamer.SignedInGamers[index].GetFriends());
                        }
                        catch
                        {
                            List<string> ok = new List<string>();
                            ok.Add("Ok");
                            if (Guide.IsTrialMode)
                            {
                                Guide.BeginShowMessageBox("Didnt work...", "Guess you cant send messages for some reason... But I'm a nice guy, so Avatars Unlocked anyway!", ok, 0, MessageBoxIcon.Warning, null, null);
                            }
                            else
                            {
                                Guide.BeginShowMessageBox("Didnt work...", "Guess you cant send messages for some reason...", ok, 0, MessageBoxIcon.Warning, null, null);
                            }
                        }
                        allowAvatars = true;
                    }
                    else if (menuItem == 3)
                    {
                        Exit();
                    }
                }
                // Refreshes the snapshots before returning, so presses handled on the menu do not
                // count as new next frame.
                for (int i = 0; i < 4; i++)
                {
                    lastState[i] = GamePad.GetState((PlayerIndex)i);
                }
                base.Update(gameTime);
                return;
            }

            // Start or A on any pad other than the primary one toggles that pad in
            // otherControllers; a pad that leaves has its motors stopped first.
            for (int i = 0; i < 4; i++)
            {
                PlayerIndex myIndex = (PlayerIndex)i;
                if (myIndex != index)
                {
                    if (justPressed(Buttons.Start, myIndex) || justPressed(Buttons.A, myIndex))
                    {
                        if (!otherControllers.Contains(myIndex))
                        {
                            otherControllers.Add(myIndex);
                        }
                        else
                        {
                            GamePad.SetVibration(myIndex, 0, 0);
                            otherControllers.Remove(myIndex);
                        }
                    }
                }
            }

            // B backs out only when no sequence is in progress (codePos 0) or shooter mode is on,
            // and only if B is not the step the sequence expects. In shooter mode at step 8, where
            // B is expected, B advances the sequence instead of leaving.
            if (justPressed(Buttons.B, index))
            {
                if (codePos == 0 || zombieShooterMode)
                {

                    if (!justPressed(codeButtons[codePos], index) && !justPressed(codeStickButtons[codePos], index))
                    {
                        button.Play();
                        // Leaves shooter mode if it is on; otherwise it reopens the menu. Live
                        // speed and power drop to zero, which also stops the massage toggling
                        // further down.
                        if (zombieShooterMode)
                        {
                            zombieShooterMode = false;
                        }
                        else if (!showMenu)
                        {
                            showMenu = true;
                        }
                        else
                        {
                            showSplash = true;
                        }
                        power = 0;
                        speed = 0;
                    }
                }
            }

            // Each correct press advances one step and restarts the three-second window. Finishing
            // all ten steps stops every motor, zeroes the levels, switches back to the zombie,
            // turns on shooter mode and plays a sound.
            if (justPressed(codeButtons[codePos], index) || justPressed(codeStickButtons[codePos], index))
            {
                codePos++;
                if (codePos >= codeStickButtons.Count)
                {
                    GamePad.SetVibration(index, 0, 0);
                    for (int i = 0; i < otherControllers.Count; i++)
                    {
                        GamePad.SetVibration(otherControllers[i], 0, 0);
                    }
                    speed = 0;
                    power = 0;
                    zombieShooterMode = true;
                    useAvatar = false;
                    rainbowMean.Play();
                    codePos = 0;
                }
                codeTimer = 0;
            }
            else
            {
                // Three seconds without a correct step send the sequence back to step 0.
                if (codeTimer > 3)
                {
                    codePos = 0;
                    codeTimer = 0;
                }
            }


            codeTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Once avatars are unlocked, X switches between the avatar and the zombie.
            if (allowAvatars && justPressed(Buttons.X, index))
            {
                button.Play();
                useAvatar = !useAvatar;
            }
            // Reaching the main mode restarts the avatar-loading wait for the next time it is
            // needed.
            timeSinceFirstLoad = 0;
            // The animation's bones are copied in fresh each frame before the overrides, so
            // overrides do not build up from frame to frame. The face is angry while both levels
            // are above zero and neutral otherwise.
            if (useAvatar && allowAvatars && avatarRenderer != null && avatarRenderer.IsLoaded)
            {
                avatarAnimation.Update(gameTime.ElapsedGameTime, true);
                if (speed > 0 && power > 0)
                {
                    avatarExpression.LeftEye = AvatarEye.Angry;
                    avatarExpression.RightEye = AvatarEye.Angry;
                    avatarExpression.RightEyebrow = AvatarEyebrow.Angry;
                    avatarExpression.LeftEyebrow = AvatarEyebrow.Angry;
                    avatarExpression.Mouth = AvatarMouth.Angry;
                }
                else
                {
                    avatarExpression.LeftEye = AvatarEye.Neutral;
                    avatarExpression.RightEye = AvatarEye.Neutral;
                    avatarExpression.RightEyebrow = AvatarEyebrow.Neutral;
                    avatarExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                    avatarExpression.Mouth = AvatarMouth.Neutral;
                }
                avatarAnimation.BoneTransforms.CopyTo(avatarBones, 0);
                // Avatar bones 5, 14 and 19 are driven from the first three zombie bone
                // transforms, so the avatar picks up the zombie's motion.
                avatarBones[5] = zombieAnimation.GetBoneTransforms()[0];
                avatarBones[14] = zombieAnimation.GetBoneTransforms()[1];
                avatarBones[19] = zombieAnimation.GetBoneTransforms()[2];
            }

            // Bumpers raise the targets by whole steps and the triggers lower them, except in
            // Manual, where the triggers gate the motors instead. The sticks change both targets
            // smoothly in every pattern.
            if (!zombieShooterMode)
            {

                
                if (justPressed(Buttons.Y, index))
                {
                    oneController = !oneController;
                }

                // Bumper and trigger steps are rounded to whole numbers; for example 3.4 plus one
                // gives 4.4, which rounds to 4.
                if (pattern != VibrationPattern.Manual)
                {
                    if (justPressed(Buttons.LeftShoulder, index))
                    {
                        targetSpeed++;
                        targetSpeed = (float)Math.Round(targetSpeed);
                    }
                    else if (justPressed(Buttons.LeftTrigger, index))
                    {
                        targetSpeed--;
                        targetSpeed = (float)Math.Round(targetSpeed);
                    }
                    
                    if (justPressed(Buttons.RightShoulder, index))
                    {
                        targetPower++;
                        targetPower = (float)Math.Round(targetPower);
                    }
                    else if (justPressed(Buttons.RightTrigger, index))
                    {
                        targetPower--;
                        targetPower = (float)Math.Round(targetPower);
                    }

                    // The left stick moves targetSpeed at up to 5 units per second, so full tilt
                    // for 1/60 s adds about 0.083. Below 1, pushing up snaps the target to 1 and
                    // pushing down snaps it to 0, so the stick never leaves it between 0 and 1.
                    targetSpeed += GamePad.GetState(index).ThumbSticks.Left.Y * (float)gameTime.ElapsedGameTime.TotalSeconds * 5;
                    if (targetSpeed < 1)
                    {
                        if (GamePad.GetState(index).ThumbSticks.Left.Y > 0)
                        {
                            targetSpeed = 1;

                        }
                    }
                    if (targetSpeed < 1)
                    {
                        if (GamePad.GetState(index).ThumbSticks.Left.Y < 0)
                        {
                            targetSpeed = 0;
                        }
                    }


                    // The right stick drives targetPower at the same rate, with the same snaps
                    // around 1.
                    targetPower += GamePad.GetState(index).ThumbSticks.Right.Y * (float)gameTime.ElapsedGameTime.TotalSeconds * 5;
                    if (targetPower < 1)
                    {
                        if (GamePad.GetState(index).ThumbSticks.Right.Y > 0)
                        {
                            targetPower = 1;

                        }
                    }
                    if (targetPower < 1)
                    {
                        if (GamePad.GetState(index).ThumbSticks.Right.Y < 0)
                        {
                            targetPower = 0;
                        }
                    }
                    
                }
                else
                {
                    // Manual: the sticks set both targets under the same rules, but the triggers
                    // are read as held states rather than as steps.
                    targetSpeed += GamePad.GetState(index).ThumbSticks.Left.Y * (float)gameTime.ElapsedGameTime.TotalSeconds * 5;
                    if (targetSpeed < 1)
                    {
                        if (GamePad.GetState(index).ThumbSticks.Left.Y > 0)
                        {
                            targetSpeed = 1;

                        }
                    }
                    if (targetSpeed < 1)
                    {
                        if (GamePad.GetState(index).ThumbSticks.Left.Y < 0)
                        {
                            targetSpeed = 0;
                        }
                    }


                    targetPower += GamePad.GetState(index).ThumbSticks.Right.Y * (float)gameTime.ElapsedGameTime.TotalSeconds * 5;
                    if (targetPower < 1)
                    {
                        if (GamePad.GetState(index).ThumbSticks.Right.Y > 0)
                        {
                            targetPower = 1;

                        }
                    }
                    if (targetPower < 1)
                    {
                        if (GamePad.GetState(index).ThumbSticks.Right.Y < 0)
                        {
                            targetPower = 0;
                        }
                    }
                    // Held triggers switch the left and right motors in the Manual output block
                    // further down.
                    manualLeftOn = GamePad.GetState(index).IsButtonDown(Buttons.LeftTrigger);
                    manualRightOn = GamePad.GetState(index).IsButtonDown(Buttons.RightTrigger);

                    //end manual
                }


                // speed chases targetSpeed by 0.1 per frame once they differ by more than 0.1,
                // with two shortcuts: a target of 1 or more lifts speed from below 1 straight to
                // 1, and a target of 0.5 or less drops a speed at or below 1 to 0. For target 3
                // from 0: first frame 1, then 1.1, 1.2 and so on, ending within 0.1 of 3 after
                // about twenty frames.
                if (Math.Abs(speed - targetSpeed) > 0.1)
                {
                    if (targetSpeed >= 1 && speed < 1)
                    {
                        speed = 1;
                    }
                    else if (targetSpeed <= 0.5 && speed <= 1)
                    {
                        speed = 0;
                    }
                    else
                    {
                        float sign = Math.Sign(targetSpeed - speed);
                        speed += sign * 0.1f;
                    }
                }
                // power follows targetPower under the same rules.
                if (Math.Abs(power - targetPower) > 0.1)
                {
                    if (targetPower >= 1 && power < 1)
                    {
                        power = 1;
                    }
                    else if (targetPower <= 0.5 && power <= 1)
                    {
                        power = 0;
                    }
                    else
                    {
                        float sign = Math.Sign(targetPower - power);
                        power += sign * 0.1f;
                    }

                }

                // Targets are clamped to 0 to 10 only after the chase step, so a value pushed past
                // a bound this frame has already driven one step of chasing.
                targetSpeed = Math.Min(Math.Max(targetSpeed, 0), 10);
                targetPower = Math.Min(Math.Max(targetPower, 0), 10);
            }
            // Trial mode caps both targets at 5.
            if (Guide.IsTrialMode)
            {
                targetPower = (float)Math.Min(targetPower, 5);
                targetSpeed = (float)Math.Min(targetSpeed, 5);
            }

            // In shooter mode, small remainders below 0.1 are snapped to zero.
            if(zombieShooterMode)
            {
                if(speed < .1)
                {
                    speed = 0;
                }
                if (power < .1)
                {
                    power = 0;
                }
            }
            // A cycles the pattern only in the massage mode. Shooter mode is switched on earlier
            // in the frame, so the A that completes the sequence does not also change the pattern.
            if (justPressed(Buttons.A, index) && !showBuyScreen && !showMenu && !showSplash && !zombieShooterMode)
            {
                button.Play();
                int newPattern = (int)pattern;
                newPattern++;
                // The pattern cycles through the five values before Count. The motorState list
                // must stay in step with the enum.
                if (newPattern >= (int)VibrationPattern.Count)
                    newPattern = 0;
                pattern = (VibrationPattern)newPattern;
            }

            if (!zombieShooterMode)
            {
                // timer keeps falling while either level is zero, so the first toggle after both
                // become nonzero happens at once.
                timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (timer <= 0 && speed != 0 && power != 0)
                {

                    vibOn = !vibOn;
                    if (vibOn)
                    {
                        // On phase: BothMotors drives both motors, LeftMotor and Alternate drive
                        // the left one and RightMotor the right one, each at power / 10 (0 to 1).
                        // Manual sets nothing here.
                        if (pattern == VibrationPattern.BothMotors)
                        {
                            GamePad.SetVibration(index, power / 10, power / 10);
                            for (int i = 0; i < otherControllers.Count; i++)
                            {
                                GamePad.SetVibration(otherControllers[i], power / 10, power / 10);
                            }
                        }
                        else if (pattern == VibrationPattern.LeftMotor || pattern == VibrationPattern.Alternate)
                        {
                            GamePad.SetVibration(index, power / 10, 0);
                            for (int i = 0; i < otherControllers.Count; i++)
                            {
                                GamePad.SetVibration(otherControllers[i], power / 10, 0);
                            }
                        }
                        else if (pattern == VibrationPattern.RightMotor)
                        {
                            GamePad.SetVibration(index, 0, power / 10);
                            for (int i = 0; i < otherControllers.Count; i++)
                            {
                                GamePad.SetVibration(otherControllers[i], 0, power / 10);
                            }
                        }
                    }
                    else
                    {
                        // Off phase: in the full version Alternate moves the buzz to the right
                        // motor, which makes it alternate left and right; every other case goes
                        // silent.
                        if (pattern == VibrationPattern.Alternate && !Guide.IsTrialMode)
                        {
                            GamePad.SetVibration(index, 0, power / 10);
                            for (int i = 0; i < otherControllers.Count; i++)
                            {
                                GamePad.SetVibration(otherControllers[i], 0, power / 10);
                            }
                        }
                        else
                        {
                            GamePad.SetVibration(index, 0, 0);
                            for (int i = 0; i < otherControllers.Count; i++)
                            {
                                GamePad.SetVibration(otherControllers[i], 0, 0);
                            }
                        }

                    }

                    // Length of each half-cycle in seconds: speed 10 gives 0.05, speed 5 gives
                    // 0.55 and speed 1 gives 0.95.
                    timer = 1 - speed / 10 + 0.05f;

                }

                // Manual in the full version sets the motors on every frame: left at speed / 10
                // while the left trigger is held, right at power / 10 while the right trigger is
                // held.
                if (pattern == VibrationPattern.Manual && !Guide.IsTrialMode)
                {
                    float vleft = 0;
                    float vright = 0;
                    if (manualLeftOn)
                    {
                        vleft = speed / 10;
                    }
                    if (manualRightOn)
                    {
                        vright = (power / 10);
                    }
                    
                    GamePad.SetVibration(index, vleft, vright);
                    for (int i = 0; i < otherControllers.Count; i++)
                    {
                        GamePad.SetVibration(otherControllers[i], vleft, vright);
                    }
                }
                else
                {
                    // With either level at zero the toggle above does nothing, so the motors are
                    // switched off here.
                    if (speed == 0 || power == 0)
                    {
                        GamePad.SetVibration(index, 0, 0);
                        for (int i = 0; i < otherControllers.Count; i++)
                        {
                            GamePad.SetVibration(otherControllers[i], 0, 0);
                        }
                    }
                }

                // In trial mode, any pattern other than value 0 can be selected but does nothing:
                // the levels are zeroed and the motors stopped on each such frame.
                if (Guide.IsTrialMode && ((int)pattern) != 0)
                {
                    targetPower = 0;
                    targetSpeed = 0;
                    speed = 0;
                    power = 0;
                    GamePad.SetVibration(index, 0, 0);
                    for (int i = 0; i < otherControllers.Count; i++)
                    {
                        GamePad.SetVibration(otherControllers[i], 0, 0);
                    }
                }
            }
            //Update calculations
            speedRot = -.3f;
            powerRot = .3f;
            // -1.57 rad is about a quarter turn about X; the bust is turned that way and moved to
            // zombiePos before the animation step, which runs in every mode past the menu.
            zombieAnimation.Update(gameTime, false, Matrix.CreateRotationX(-1.57f) * Matrix.CreateTranslation(zombiePos));
            

            if (Guide.IsTrialMode)
            {
                // lastTime % 45 exceeds 44.8 only in the last 0.2 s of each 45-second span, and
                // lastTime resets when the screen appears, so trial play is interrupted about
                // every 45 seconds with all levels zeroed.
                if (lastTime % (45 * 1) > 45 * 1 - 0.2f && !showBuyScreen)
                {
                    lastTime = 0;
                    showBuyScreen = true;
                    targetSpeed = 0;
                    targetPower = 0;
                    speed = 0;
                    power = 0;
                }
                lastTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                
            }

            if (zombieShooterMode)
            {
                // Shooter mode holds the massage targets and speed at zero; power is raised by
                // hits instead.
                speed = 0;
                targetPower = 0;
                targetSpeed = 0;
                // The reticle moves up to 1000 px/s with a circular dead zone. Y is subtracted
                // because stick-up is positive while screen Y grows downward, and the result is
                // clamped to the 1280x720 screen.
                reticalPos.X += GamePad.GetState(index, GamePadDeadZone.Circular).ThumbSticks.Left.X * 1000 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                reticalPos.Y -= GamePad.GetState(index, GamePadDeadZone.Circular).ThumbSticks.Left.Y * 1000 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                reticalPos.X = Math.Max(Math.Min(reticalPos.X, 1280),0);
                reticalPos.Y = Math.Max(Math.Min(reticalPos.Y, 720), 0);

                // The A that completes the hidden sequence also counts here, so it fires a first
                // beam on that same frame.
                if (justPressed(Buttons.A, index) || justPressed(Buttons.RightTrigger, index))
                {
                    // The shot's side comes from the reticle offset from screen centre, with Y
                    // flipped from screen-down to world-up. The beam starts two units out on that
                    // side and flies back toward the centre at unit speed.
                    Vector3 position = new Vector3(reticalPos - new Vector2(640, 360), 0);
                    position.Y *= -1;
                    // A shot fired from the exact centre is given a random direction.
                    if (position.Length() < 1)
                    {
                        position.X = random.Next(100) - 50;
                        position.Y = random.Next(100) - 50;
                        position.Z = random.Next(100) - 50;
                        position.Normalize();
                    }
                    position.Z = 0;
                    position.Normalize();
                    Vector3 velocity = -position;
                    position *= 2;
                    rainbows.Add(new Rainbow(position, velocity));
                }
                // Walks the list backward, so RemoveAt does not skip the next beam.
                for (int i = rainbows.Count - 1; i >= 0; i--)
                {
                    rainbows[i].Update(gameTime);
                    if (zombieAnimation.collision1.Intersects(rainbows[i].collision) || zombieAnimation.collision2.Intersects(rainbows[i].collision))
                    {
                        //get hit
                        moans[random.Next(moans.Count)].Play();
                        // Each hit adds 5 power, up to 10.
                        power += 5;
                        if (power > 10)
                            power = 10;
                        zombieAnimation.impact(rainbows[i].velocity);
                        rainbows.RemoveAt(i);
                    }
                }
                // Power decays by 15 per second, so a full 10 fades in about 0.67 s. Unlike in the
                // massage modes, power goes to SetVibration without being divided by 10.
                power -= 15 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (power < 0)
                    power = 0;
                GamePad.SetVibration(index, power, power);
                for (int i = 0; i < otherControllers.Count; i++)
                {
                    GamePad.SetVibration(otherControllers[i], power, power);
                }
            }
            // End-of-frame snapshot that justPressed compares against on the next frame.
            for (int i = 0; i < 4; i++)
            {
                lastState[i] = GamePad.GetState((PlayerIndex)i);
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Shared generator for the logo wobble, moan choice and random shot directions.
        /// </summary>
        public static Random random = new Random();
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            // The background is drawn under every screen.
            spriteBatch.Begin();
            spriteBatch.Draw(background, Vector2.Zero, Color.White);
            spriteBatch.End();

            if (showSplash)
            {
                spriteBatch.Begin();
                // The logo turns about its centre by logoRot; the prompt below pulses in scale
                // between 0.5 and 1.0, following sin(3t) * 0.25 + 0.75.
                spriteBatch.Draw(logo, new Vector2(640, 360), null, Color.White, (logoRot), new Vector2(logo.Width, logo.Height) * 0.5f, 1, SpriteEffects.None, 1);
                spriteBatch.Draw(pressStart, new Vector2(640, 550), null, Color.White, 0, new Vector2(pressStart.Width, pressStart.Height) * 0.5f, (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 3) * 0.25f + 0.75f, SpriteEffects.None, 1);
                spriteBatch.End();
                return;
            }

            if (showMenu)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(menuBG, new Vector2(640, 360), null, Color.White, 0, new Vector2(menuBG.Width * 0.5f, menuBG.Height * 0.5f), 1, SpriteEffects.None, 0);

                // Rows are 100 px apart, starting at y 300. In the full version the buy row is not
                // drawn, so the highlight index is shifted: menuItem 2 and 3 land on rows 1 and 2.
                float ypos = 300;
                
                int selectedMenu = menuItem;
                if (!Guide.IsTrialMode)
                {
                    if (selectedMenu != 0)
                        selectedMenu--;
                }
                spriteBatch.Draw(selectedTex, new Vector2(640, ypos + 100 * selectedMenu) - new Vector2(selectedTex.Width, selectedTex.Height) * 0.5f, Color.White);

                if (menuItem == 0)
                {
                    // The selected row uses the D texture at 1.2 scale; the origin is taken from
                    // the N texture's size.
                    spriteBatch.Draw(startD, new Vector2(640, ypos), null, Color.White, 0, new Vector2(startN.Width * 0.5f, startN.Height * 0.5f), 1.2f, SpriteEffects.None, 0);
                }
                else
                {
                    spriteBatch.Draw(startN, new Vector2(640, ypos), null, Color.White, 0, new Vector2(startN.Width * 0.5f, startN.Height * 0.5f), 1f, SpriteEffects.None, 0);
                }
                ypos += 100;

                if (Guide.IsTrialMode)
                {
                    if (menuItem == 1)
                    {
                        spriteBatch.Draw(buyD, new Vector2(640, ypos), null, Color.White, 0, new Vector2(buyN.Width * 0.5f, buyN.Height * 0.5f), 1.2f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(buyN, new Vector2(640, ypos), null, Color.White, 0, new Vector2(buyN.Width * 0.5f, buyN.Height * 0.5f), 1f, SpriteEffects.None, 0);
                    }
                    ypos += 100;
                }
                // In trial mode the share row uses its own art until avatars are unlocked.
                if (Guide.IsTrialMode && !allowAvatars)
                {
                    if (menuItem == 2)
                    {
                        spriteBatch.Draw(shareDTrial, new Vector2(640, ypos), null, Color.White, 0, new Vector2(shareN.Width * 0.5f, shareN.Height * 0.5f), 1.2f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(shareNTrial, new Vector2(640, ypos), null, Color.White, 0, new Vector2(shareN.Width * 0.5f, shareN.Height * 0.5f), 1f, SpriteEffects.None, 0);
                    }
                }
                else
                {
                    if (menuItem == 2)
                    {
                        spriteBatch.Draw(shareD, new Vector2(640, ypos), null, Color.White, 0, new Vector2(shareN.Width * 0.5f, shareN.Height * 0.5f), 1.2f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(shareN, new Vector2(640, ypos), null, Color.White, 0, new Vector2(shareN.Width * 0.5f, shareN.Height * 0.5f), 1f, SpriteEffects.None, 0);
                    }
                }
                ypos += 100;

                if (menuItem == 3)
                {
                    spriteBatch.Draw(quitD, new Vector2(640, ypos), null, Color.White, 0, new Vector2(quitN.Width * 0.5f, quitN.Height * 0.5f), 1.2f, SpriteEffects.None, 0);
                }
                else
                {
                    spriteBatch.Draw(quitN, new Vector2(640, ypos), null, Color.White, 0, new Vector2(quitN.Width * 0.5f, quitN.Height * 0.5f), 1f, SpriteEffects.None, 0);
                }
                spriteBatch.End();
                base.Draw(gameTime);
                return;
            }

            if(!zombieShooterMode)
            {

            
             // Rotates the tube about a pivot halfway across and three quarters down the texture:
             // move the pivot to the origin, rotate by speedRot, then move it to (212, 120) plus
             // the pivot offset. Before rotation, local (0, 0) therefore lands at (212, 120).
             spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
    Matrix.CreateTranslation(new Vector3(-speedTex.Width * 0.5f, -speedTex.Height * 0.75f, 0)) *
    Matrix.CreateRotationZ(speedRot) *
    Matrix.CreateTranslation(new Vector3(212 + speedTex.Width * 0.5f, 120 + speedTex.Height * 0.75f, 0)));

            int bloodX = 48;
            

            if (speed > 0)
            {

                spriteBatch.Draw(bloodBot, new Vector2(bloodX, 373), Color.White);
               
                // The blood column is 410 px times (level / 10 - 0.1) tall and grows upward from y
                // 373: level 1 gives 0, 5 gives 164 and 10 gives 369.
                int h = (int)((410) * (speed / 10f - 0.1f));
                spriteBatch.Draw(bloodFill, new Rectangle(bloodX, 373 - h, bloodFill.Width, h), Color.White);
                spriteBatch.Draw(bloodTop, new Vector2(bloodX, 373 - h), Color.White);
            }
                
                // Manual shows the alternate tube art.
                if (pattern == VibrationPattern.Manual)
                {
                    spriteBatch.Draw(speedManualTex, new Vector2(0,0), Color.White);
                }
                else
                {
                    spriteBatch.Draw(speedTex, new Vector2(0, 0), Color.White);
                }
            spriteBatch.End();
            // The power tube uses the same pivot scheme, placed at (910, 120) and rotated by
            // powerRot.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
    Matrix.CreateTranslation(new Vector3(-powerTex.Width * 0.5f, -powerTex.Height * 0.75f, 0)) *
    Matrix.CreateRotationZ(powerRot) *
    Matrix.CreateTranslation(new Vector3(910 + powerTex.Width * 0.5f, 120 + powerTex.Height * 0.75f, 0)));
           
            if (power > 0)
            {
                spriteBatch.Draw(bloodBot, new Vector2(bloodX, 373), Color.White);
                int h = (int)((410) * (power / 10f - 0.1f));
                spriteBatch.Draw(bloodFill, new Rectangle(bloodX, 373 - h, bloodFill.Width, h), Color.White);
                spriteBatch.Draw(bloodTop, new Vector2(bloodX, 373 - h), Color.White);
            }
            
            if (pattern == VibrationPattern.Manual)
            {
                spriteBatch.Draw(powerManualTex, new Vector2(0, 0), Color.White);
            }
            else
            {
                spriteBatch.Draw(powerTex, new Vector2(0, 0), Color.White);
            }
            spriteBatch.End();
            }
            // The 3D pass runs with depth testing on and with blending and alpha testing off.
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.AlphaBlendEnable = false;
            GraphicsDevice.RenderState.AlphaTestEnable = false;
            
            // If avatar mode is on but the renderer is still null, neither branch draws a
            // character this frame.
            if (useAvatar && allowAvatars && avatarRenderer != null)
            {
                // Assign matrices.
                avatarRenderer.View = View;
                avatarRenderer.Projection = Proj;
                // The avatar is doubled in size, turned about half a turn around Y, and lowered by
                // twice its height minus 0.5.
                avatarRenderer.World = Matrix.CreateScale(2) * Matrix.CreateRotationY(3.14f) * Matrix.CreateTranslation(new Vector3(0, -avatarDescription.Height * 2 + 0.5f, 0));

                // Draw the avatar.
                avatarRenderer.Draw(avatarBones, avatarExpression);

                if (!zombieShooterMode)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(useZombieTexture, usePos - new Vector2(useZombieTexture.Width, useZombieTexture.Height) * 0.5f, Color.White);
                    spriteBatch.End();
                }
                
            }
            else if(!useAvatar || !allowAvatars)
            {
                // Used whenever avatars are off or locked. The Power value sent to the shader is
                // also scaled by speed; for example, power 8 and speed 5 give 0.8 * 0.5 = 0.4.
                effect.Parameters["Bones"].SetValue(
            zombieAnimation.GetSkinTransforms());
                effect.Parameters["View"].SetValue(
                               View);
                effect.Parameters["Projection"].SetValue(
                                   Proj);
                effect.Parameters["CamPos"].SetValue(new Vector3(0, 0, 2));
                effect.Parameters["Speed"].SetValue(zombieAnimation.zombieSpeed / 10);
                effect.Parameters["Power"].SetValue(zombieAnimation.zombiePower / 10 * (zombieAnimation.zombieSpeed / 10));
                effect.Parameters["Time"].SetValue(zombieAnimation.time);

                
                GraphicsDevice.Textures[0] = zombieDiffuse;
                bust.Meshes[0].Draw();
                // Depth is cleared between the two meshes, so mesh 1 is always drawn over mesh 0.
                GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.White, 1.0f, 0);
                bust.Meshes[1].Draw();

                if (!zombieShooterMode)
                {
                    spriteBatch.Begin();
                    // The hint shows the avatar option, or its locked art until avatars are
                    // unlocked.
                    if (allowAvatars)
                    {
                        spriteBatch.Draw(useAvatarTexture, usePos - new Vector2(useAvatarTexture.Width, useAvatarTexture.Height) * 0.5f, Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(useAvatarLockedTexture, usePos - new Vector2(useAvatarLockedTexture.Width, useAvatarLockedTexture.Height) * 0.5f, Color.White);
                    }
                    spriteBatch.Draw(back, backPos - new Vector2(0, back.Height) * 0.5f, Color.White);
                    spriteBatch.End();
                }
            }

            if (zombieShooterMode)
            {
                // Beams are drawn with alpha blending, which is switched off again afterwards; the
                // reticle spins at 1 rad/s at half size.
                GraphicsDevice.RenderState.AlphaBlendEnable = true;
                for(int i = 0; i < rainbows.Count; i ++) {
                    rainbows[i].Draw(gameTime);
                }
                GraphicsDevice.RenderState.AlphaBlendEnable = false;
                spriteBatch.Begin();
                spriteBatch.Draw(back, backPos - new Vector2(0, back.Height) * 0.5f, Color.White);
                spriteBatch.Draw(retical
                    , reticalPos, null, Color.White, (float)gameTime.TotalGameTime.TotalSeconds, new Vector2(retical.Width, retical.Height) * 0.5f, 0.5f, SpriteEffects.None, 1f);
                spriteBatch.End();
            }
            spriteBatch.Begin();
            if (!zombieShooterMode)
            {
                spriteBatch.Draw(pressStartToJoin, new Vector2(900, 85), Color.White);

                // The pattern icon is centred using the first icon's size.
                spriteBatch.Draw(motorState[((int)pattern)], new Vector2(640, 625) - new Vector2(motorState[0].Width, motorState[0].Height) * 0.5f, Color.White);
                // Trial mode locks every pattern except value 0 and draws the lock overlay on top
                // of its icon.
                if (Guide.IsTrialMode && (int)pattern != 0)
                {
                    spriteBatch.Draw(locked, new Vector2(640, 625) - new Vector2(locked.Width, locked.Height) * 0.5f, Color.White);
                }
            }
            // The buy screen is drawn last, so it covers everything else.
            if (showBuyScreen)
            {
                spriteBatch.Draw(buyScreen, new Vector2(640, 360), null, Color.White, 0, new Vector2(buyScreen.Width, buyScreen.Height) * 0.5f, 1, SpriteEffects.None, 1);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
