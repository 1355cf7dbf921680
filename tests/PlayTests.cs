/*
 * Plays chapter 1 with simulated touches, held keys and fixed host steps, then checks the worm's
 * position, animator values, sounds, camera, checkpoints and death handling. Touch and Hold fill
 * the input for a number of steps. The positions checked fit a pace of 0.1 per step, for example
 * 20 steps left take the worm from 5 to 3. FallIntoPit moves the worm through the checkpoint at x
 * 10 and then drops it into the pit at x 22; the revive, game-over and interstitial-ad tests build
 * on that. Settings such as PlayerController, HasPremium, Screen.width and reachability are
 * changed in the middle of play.
 */
using MelviNor.NinjaWorm.Core;
using MelviNor.NinjaWorm.Utils;
using UnityEngine;
using Xunit;

namespace MelviNor.NinjaWorm.Tests
{
    public class PlayTests : Game
    {
        private const string Revive = "InGame/Revive";
        private const string GameOver = "InGame/GameOver";
        /// <summary>
        /// Text expected in the output whenever an ad is shown, for both the revive ad and the
        /// third-game-over ad.
        /// </summary>
        private const string AdShown = "Monetization: ad shown (stand-in)";

        private static Movement Player => Manager.Movement;
        /// <summary>
        /// Animator on the sprite child; the tests read its Grounded, HorizontalSpeed and
        /// VerticalSpeed values.
        /// </summary>
        private static Animator Anim => Player.PlayerSprite.GetComponent<Animator>();

        [Fact]
        public void TouchZonesMoveFlipAndJumpTheWorm()
        {
            PlayChapter1();

            // On the 1920-wide screen, x 600 lies in the move-right zone, x 100 in the move-left
            // zone and x 1700 in the jump zone.
            Touch(600, 50);
            Assert.InRange(Worm.position.x, 4.9f, 5.1f);
            Assert.True(Anim.GetBool("Grounded"));
            Assert.InRange(Anim.GetFloat("HorizontalSpeed"), 99f, 101f);

            // 20 steps left at 0.1 a step take the worm from 5 to 3, turn it and mirror the sprite
            // with a negative x scale.
            Touch(100, 20);
            Assert.InRange(Worm.position.x, 2.9f, 3.1f);
            Assert.False(Player.FacingRight);
            Assert.True(Player.PlayerSprite.transform.localScale.x < 0f);

            // Held for 10 steps: a jump only from the ground, so one jump's height (~13).
            Touch(1700, 10);
            Assert.False(Anim.GetBool("Grounded"));
            Assert.True(Anim.GetFloat("VerticalSpeed") > 0f);
            // After 60 more steps the worm is near its peak, and 100 steps later it has landed
            // back at y 0.5.
            Host.Step(60);
            Assert.InRange(Worm.position.y, 12.5f, 14f);

            Host.Step(100);
            Assert.Equal(0.5f, Worm.position.y, 2);
            Assert.True(Anim.GetBool("Grounded"));
            Assert.True(Sound("SfxJumpDown").isPlaying);

            // The zones follow the screen's size: 960 wide, x 200 is past the left sixth.
            Screen.width = 960;
            // Ten steps right at 0.1 a step take the worm from 3 to 4.
            Touch(200, 10);
            Assert.InRange(Worm.position.x, 3.9f, 4.1f);
            Screen.width = 1920;

            // Walking off the ledge ends grounding, so the jump zone does nothing in the air.
            Touch(600, 175);
            Assert.False(Anim.GetBool("Grounded"));
            Touch(1700, 5);
            Assert.True(Anim.GetFloat("VerticalSpeed") < 0f);
        }

        [Fact]
        public void KeysMoveInTheArrowsSchemeAndJumpKeysJump()
        {
            PlayChapter1();
            // 2 selects the arrows scheme, so the arrow keys move the worm the way the touch zones
            // did.
            Profile.PlayerController = 2;

            Hold(KeyCode.RightArrow, 50);
            Assert.InRange(Worm.position.x, 4.9f, 5.1f);
            Hold(KeyCode.LeftArrow, 20);
            Assert.InRange(Worm.position.x, 2.9f, 3.1f);
            Assert.False(Player.FacingRight);

            // Up and W in the arrows scheme, Space in the touchpad scheme.
            foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.W, KeyCode.Space })
            {
                // Space is tried with the scheme set to 1; y above 3 after 10 held steps counts as
                // a jump, and the 200 steps let the worm land before the next key.
                Profile.PlayerController = key == KeyCode.Space ? 1 : 2;
                Hold(key, 10);
                Assert.True(Worm.position.y > 3f, key + " jumps");
                Host.Step(200);
            }
        }

        [Fact]
        public void WalkingSoundStartsAboveSpeedFiveAndStopsWhenTheWormStops()
        {
            PlayChapter1();
            // The speed is set well above 5, and 30 steps let it take hold before moving.
            Player.Speed = 300f;
            Host.Step(30);

            Touch(600, 20);
            Assert.True(Sound("SfxMovement").isPlaying);

            // Lifted: the worm stops, and so does the sound with no landing sound playing.
            Host.Step();
            Assert.False(Sound("SfxJumpDown").isPlaying);
            Assert.False(Sound("SfxMovement").isPlaying);
        }

        [Fact]
        public void SpriteTiltsWithTheGroundProbes()
        {
            PlayChapter1();

            foreach (GameObject probe in new[] { Player.PlayerLeft, Player.PlayerCenter, Player.PlayerRight })
            {
                // All three probes are tilted 10 degrees about z; the sprite follows on the next
                // step, read as a positive quaternion z component.
                probe.transform.rotation = Quaternion.Euler(0f, 0f, 10f);
            }
            Host.Step();
            Assert.True(Player.PlayerSprite.transform.rotation.z > 0f);

            // Flat ground: the probes read 0 and the sprite turns back.
            Host.Step(50);
            Assert.Equal(0f, Player.PlayerSprite.transform.rotation.z, 4);
        }

        [Fact]
        public void MovingPlatformCarriesTheWorm()
        {
            PlayChapter1();
            var platform = new GameObject("Platform");
            // The deck carries the tag and the trigger collider, but the worm is expected to end
            // up parented to the deck's parent.
            var deck = new GameObject("Deck") { tag = "hareketli" };
            deck.transform.parent = platform.transform;
            BoxCollider2D box = deck.AddComponent<BoxCollider2D>();
            box.size = new Vector2(2f, 0.4f);
            box.isTrigger = true;

            // 50 steps of 0.05 move the platform 2.5 in all, and the worm is expected near x 2.5
            // with it.
            for (int i = 0; i < 50; i++)
            {
                platform.transform.position += new Vector3(0.05f, 0f, 0f);
                Host.Step();
            }

            Assert.Same(platform.transform, Worm.parent);
            Assert.InRange(Worm.position.x, 2.4f, 2.6f);
        }

        [Fact]
        public void CameraFollowsLooksAheadAndHoldsWhilePaused()
        {
            PlayChapter1();
            Transform camera = GameObject.Find("Camera").transform;

            // After 80 steps running right, the camera sits more than 1 unit ahead of the worm.
            Touch(600, 80);
            Assert.True(camera.position.x > Worm.position.x + 1f, "camera looks ahead of the running worm");

            // At rest the look-ahead returns: the camera settles on the worm plus its offsets.
            Host.Step(500);
            // Once settled, the camera is at the worm's x, 1 above it, and at z -10.
            Assert.Equal(Worm.position.x, camera.position.x, 1);
            Assert.Equal(Worm.position.y + 1f, camera.position.y, 1);
            Assert.Equal(-10f, camera.position.z, 3);

            // While paused the camera keeps its position, even when the worm is moved.
            Click("InGame/Pause");
            Vector3 held = camera.position;
            Worm.position = new Vector3(2f, 0.5f, 0f);
            Host.Step(50);
            Assert.Equal(held, camera.position);
        }

        [Fact]
        public void CheckpointBecomesActiveOnceAndReenablesItsRelatedCheckpoints()
        {
            PlayChapter1();
            Checkpoint checkpoint = Find<Checkpoint>("Checkpoint");
            Checkpoint finish = Find<Checkpoint>("Finish");
            // The finish is listed as related and disabled, so seeing it enabled again shows the
            // checkpoint fired.
            checkpoint.RelatedCheckpoints = new[] { finish.gameObject };
            finish.enabled = false;

            // 120 steps right take the worm to about x 12, past the checkpoint near x 10.
            Touch(600, 120);
            Assert.Same(checkpoint, Manager.ActiveCheckpoint);
            Assert.False(checkpoint.enabled);
            Assert.True(finish.enabled);

            // Back through it: it does not fire again.
            finish.enabled = false;
            // 60 steps left bring the worm back to about x 6, crossing the checkpoint again.
            Touch(100, 60);
            Assert.False(finish.enabled);
        }

        [Fact]
        public void ReviveAdPutsTheWormBackAtTheCheckpointAndPremiumSkipsThePanel()
        {
            PlayChapter1();
            // A pit zone of our own, with a related object to restore.
            GameObject.Find("KillZone").SetActive(false);
            var crate = new GameObject("Crate");
            crate.transform.position = new Vector3(30f, 1f, 0f);
            var pit = new GameObject("Pit");
            // The pit stays inactive until its KillZone has RelatedObjects, because Unity defers
            // Awake and OnEnable of a component added to an inactive object until activation.
            pit.SetActive(false);
            pit.transform.position = new Vector3(22f, -2f, 0f);
            BoxCollider2D box = pit.AddComponent<BoxCollider2D>();
            // A 4 by 2 trigger centred at (22, -2) spans x 20 to 24 and y -3 to -1, below where
            // FallIntoPit drops the worm.
            box.size = new Vector2(4f, 2f);
            box.isTrigger = true;
            pit.AddComponent<KillZone>().RelatedObjects = new[] { crate };
            pit.SetActive(true);
            Host.Step(200);

            FallIntoPit(true);
            Assert.True(Shown(Revive));
            // The crate is moved after the death, so finding it back at (30, 1) shows the revive
            // restored it.
            crate.transform.position = new Vector3(35f, 5f, 0f);
            float elapsed = Manager.ElapsedTime;

            Assert.Contains(AdShown, Printed(() => Click(Revive + "/Button")));
            Assert.False(Shown(Revive));
            // The revive puts the worm at the checkpoint, (10, 0.6), and takes 3 s off the elapsed
            // time.
            Assert.Equal(10f, Worm.position.x, 3);
            Assert.Equal(0.6f, Worm.position.y, 3);
            Assert.Equal(elapsed - 3f, Manager.ElapsedTime, 3);
            Assert.Equal(new Vector3(30f, 1f, 0f), crate.transform.position);

            // With premium, the same death revives at once, with no panel.
            Profile.HasPremium = true;
            FallIntoPit(false);
            Assert.False(Shown(Revive));
            Assert.Equal(10f, Worm.position.x, 3);
            Assert.InRange(Worm.position.y, 0.4f, 0.7f);
        }

        [Fact]
        public void UnansweredReviveAndOfflineDeathEndInGameOver()
        {
            PlayChapter1();
            FallIntoPit(true);
            Assert.True(Shown(Revive));
            // The revive panel waits: no game over after 100 steps, but game over by 150, with the
            // panel gone.
            Host.Step(100);
            Assert.False(Shown(GameOver));
            Host.Step(50);
            Assert.True(Shown(GameOver));
            Assert.False(Shown(Revive));

            Click(GameOver + "/Buttons/Restart");
            Host.Step();
            // Offline, a death after passing the checkpoint goes straight to game over with no
            // revive panel.
            Application.internetReachability = NetworkReachability.NotReachable;
            FallIntoPit(true);
            Assert.True(Shown(GameOver));
        }

        [Fact]
        public void ThirdGameOverShowsTheInterstitialAd()
        {
            PlayChapter1();
            for (int gameOver = 1; gameOver <= 3; gameOver++)
            {
                // No checkpoint passed: straight to game over.
                string printed = Printed(() => FallIntoPit(false));
                Assert.True(Shown(GameOver));
                // The ad shows on the third game over only, while AdsIndicator counts 1, 2, then
                // 0.
                Assert.Equal(gameOver == 3, printed.Contains(AdShown));
                Assert.Equal(gameOver % 3, Profile.AdsIndicator);
                Click(GameOver + "/Buttons/Restart");
                Host.Step();
            }
        }

        /// <summary>
        /// One finger on the touchpad at screen x for the steps given, then lifted for a step.
        /// </summary>
        private static void Touch(float x, int steps)
        {
            // The touch stays in the Began phase for every held step; y is fixed at 200 and only x
            // changes between calls.
            Input.touches = new[] { new Touch { position = new Vector2(x, 200f), phase = TouchPhase.Began } };
            Host.Step(steps);
            // Clearing the touches and stepping once lifts the finger, so the next call starts
            // from no input.
            Input.touches = new Touch[0];
            Host.Step();
        }

        private static AudioSource Sound(string name)
        {
            return Worm.Find(name).GetComponent<AudioSource>();
        }

        /// <summary>
        /// Optionally through the checkpoint, then dropped into the pit.
        /// </summary>
        private static void FallIntoPit(bool passCheckpoint)
        {
            if (passCheckpoint)
            {
                // One step at x 10 lets the checkpoint register the worm before the drop.
                Worm.position = new Vector3(10f, 0.5f, 0f);
                Host.Step();
            }
            // 20 steps from (22, 0) give the worm time to fall into the pit below.
            Worm.position = new Vector3(22f, 0f, 0f);
            Host.Step(20);
        }
    }
}
