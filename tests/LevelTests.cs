using System;
using MelviNor.NinjaWorm.Core;
using MelviNor.NinjaWorm.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MelviNor.NinjaWorm.Tests
{
    // Job 19: each level component driven by its engine messages.
    public class LevelTests : Game
    {
        public LevelTests()
        {
            // The default profile has the volume on.
            Profile.Initialize();
        }

        /// <summary>
        /// SetActive(false) comes before anything else, so the caller can add and set up components
        /// while the object is still dormant; the position is in world units with z = 0.
        /// </summary>
        private static GameObject Inactive(string name, float x = 0f, float y = 0f)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = new Vector3(x, y, 0f);
            return go;
        }

        // A kinematic body with a 1 x 1 box, named as its tag.
        private static GameObject Body(string tag, float x, float y = 0f, bool active = true)
        {
            GameObject go = Inactive(tag, x, y);
            go.tag = tag;
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            go.AddComponent<BoxCollider2D>();
            // With active false the caller can add further components first and then activate the
            // object itself.
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// An existing AudioSource is reused; the clip is mono at 44100 samples a second, so 2
        /// seconds is 88200 samples.
        /// </summary>
        private static AudioSource Sound(GameObject go, float seconds)
        {
            AudioSource source = go.GetComponent<AudioSource>() ?? go.AddComponent<AudioSource>();
            source.clip = AudioClip.Create(go.name, (int)(44100 * seconds), 1, 44100, false);
            return source;
        }

        /// <summary>
        /// The step runs right after the move, so contacts are worked out from the new position.
        /// </summary>
        private static void MoveTo(GameObject go, float x, float y = 0f)
        {
            go.transform.position = new Vector3(x, y, 0f);
            Host.Step();
        }

        /// <summary>
        /// About z alone a rotation is (0, 0, sin(a/2), cos(a/2)), so twice atan2(z, w) gives a
        /// back, within -360 to 360 degrees; z = w = 0.7071 gives 2 × 45 = 90.
        /// </summary>
        private static float Angle(Transform t) => 2f * MathF.Atan2(t.rotation.z, t.rotation.w) * Mathf.Rad2Deg;

        private static ObjectRotator Rotator(float speed, float period = 0f, bool again = false)
        {
            GameObject go = Inactive("Rotator");
            ObjectRotator rotator = go.AddComponent<ObjectRotator>();
            // A 2-second clip, long enough for the rotator test to check that it plays from
            // AudioTime.
            Sound(go, 2f);
            (rotator.Speed, rotator.Period, rotator.Again) = (speed, period, again);
            go.SetActive(true);
            return rotator;
        }

        // From (0, 0) to (endX, 0) at 5 units/s: 0.1 a step.
        private static MovingPlatform Platform(float endX, params GameObject[] rotators)
        {
            GameObject go = Inactive("Platform");
            MovingPlatform platform = go.AddComponent<MovingPlatform>();
            // The end point is a separate inactive object at (endX, 0); the platform only gets its
            // transform.
            platform.MovePosition = Inactive("End", endX).transform;
            platform.ReleatedObjectRotaters = rotators;
            platform.speed = 5f;
            go.SetActive(true);
            return platform;
        }

        /// <summary>
        /// At 0.1 a step the elevator is at 0.5 after 5 steps with the gear at +90. By step 12 it
        /// has reached 1 at step 10 and is heading back, with the gear's speed negated, while the
        /// second platform is held at its end of -1. Once basili is cleared, 20 more steps are
        /// expected to bring both back to 0, and the elevator disables itself and stops the gear.
        /// </summary>
        [Fact]
        public void MovingPlatformShuttlesElevatorStopsElevantor2FollowsBasiliRotatorsReverse()
        {
            ObjectRotator gear = Rotator(90f);
            MovingPlatform elevator = Platform(1f, gear.gameObject);
            (elevator.Elevator, elevator.Reversable) = (true, true);
            MovingPlatform pressed = Platform(-1f);
            (pressed.Elevantor2, pressed.basili) = (true, true);

            Host.Step(5);
            Assert.Equal(0.5f, elevator.transform.position.x, 3);
            Assert.Equal(90f, gear.Speed);

            Host.Step(7);
            Assert.Equal(-90f, gear.Speed);
            Assert.Equal(-1f, pressed.transform.position.x, 3);

            pressed.basili = false;
            Host.Step(20);
            Assert.Equal(0f, elevator.transform.position.x, 3);
            Assert.False(elevator.enabled);
            Assert.Equal(0f, gear.Speed);
            Assert.Equal(0f, pressed.transform.position.x, 3);
        }

        /// <summary>
        /// Ten steps at -90 degrees a second come to -18 degrees, so a step is 0.02 s. After 60
        /// steps, or 1.2 s (108 degrees at 90 a second), the one-period rotator is expected to have
        /// stopped and disabled itself. It may overshoot 45 by up to one step's 1.8 degrees, hence
        /// the 47 bound, while the Again rotator keeps turning past 90.
        /// </summary>
        [Fact]
        public void ObjectRotatorSpinsTurnsAPeriodOrGoesOnAgainPlaysFromAudioTime()
        {
            ObjectRotator spinner = Rotator(-90f);
            spinner.AudioTime = 0.05f;
            ObjectRotator once = Rotator(90f, 45f);
            ObjectRotator again = Rotator(90f, 45f, true);
            AudioSource sound = spinner.GetComponent<AudioSource>();

            Host.Step();
            Assert.True(sound.isPlaying);
            Assert.Equal(0.05f, sound.time, 3);

            Host.Step(9);
            Assert.Equal(-18f, Angle(spinner.transform), 2);

            Host.Step(50);
            Assert.False(once.enabled);
            Assert.InRange(Angle(once.transform), 44.9f, 47f);
            Assert.True(again.enabled);
            Assert.True(Angle(again.transform) > 90f);
        }

        [Fact]
        public void ObjectTriggerActivatesOnTheCountedTaggedEntryAndUndoesOnExit()
        {
            MovingPlatform platform = Platform(1f);
            platform.enabled = false;
            ObjectRotator rotator = Rotator(90f);
            rotator.enabled = false;
            Rigidbody2D released = Body("Untagged", 50f).GetComponent<Rigidbody2D>();
            GameObject pad = Inactive("Pad");
            pad.AddComponent<BoxCollider2D>().isTrigger = true;
            ObjectTrigger trigger = pad.AddComponent<ObjectTrigger>();
            (trigger.TriggerTag, trigger.TriggerCount, trigger.TriggerExit) = (new[] { "Box" }, 2, true);
            trigger.MovingRelatedObjects = new[] { platform.gameObject };
            trigger.RotateRelatedObjects = new[] { rotator.gameObject };
            trigger.KinematicRelatedObjects = new[] { released.gameObject };
            pad.SetActive(true);
            GameObject first = Body("Box", 10f);

            MoveTo(first, 0f);
            MoveTo(Body("Untagged", 10f), 0f);
            Assert.True(released.isKinematic);

            MoveTo(Body("Box", 10f), 0f);
            Assert.False(released.isKinematic);
            Assert.False(platform.enabled);

            Host.Step();
            Assert.True(platform.enabled && rotator.enabled);

            MoveTo(first, 10f);
            Assert.False(rotator.enabled);
            Assert.True(released.isKinematic);
        }

        [Fact]
        public void Bolum1SonEngelOpensTheDoorAndTurnsTheWheelsOnThreeDistinctStones()
        {
            Transform door = Inactive("Kapi", 5f, 5f).transform;
            Transform[] wheels = { Inactive("Cark0", 6f, 5f).transform, Inactive("Cark1", 7f, 5f).transform };
            GameObject link = Inactive("SonEngel");
            link.AddComponent<BoxCollider2D>().isTrigger = true;
            Bolum1SonEngel engel = link.AddComponent<Bolum1SonEngel>();
            (engel.Kapi, engel.Cark) = (door, wheels);
            link.SetActive(true);

            // Two stones, the second one twice under the same name: not enough.
            foreach (string name in new[] { "Tas1", "Tas2", "Tas2" })
            {
                GameObject stone = Body("KucukTas", 20f);
                stone.name = name;
                MoveTo(stone, 0f);
            }

            Host.Step(10);
            Assert.Equal(5f, door.position.y);

            // This stone keeps the name Body gave it, KucukTas, which makes three distinct names
            // with Tas1 and Tas2. Only then is the door expected to sink below 4.95 within 10
            // steps and the wheels to turn opposite ways, the first one negative.
            MoveTo(Body("KucukTas", 20f), 0f);
            Host.Step(10);
            Assert.True(door.position.y < 4.95f);
            Assert.True(Angle(wheels[0]) < 0f && Angle(wheels[1]) > 0f);
        }

        [Fact]
        public void Bolum1TekerAnimasyonuRollsOnThePlayerBackOnTasEngelStopsOnZemin()
        {
            GameObject wheel = Body("Untagged", 0f, 0f, false);
            wheel.AddComponent<Bolum1TekerAnimasyonu>().hiz = 4f;
            wheel.SetActive(true);
            Rigidbody2D body = wheel.GetComponent<Rigidbody2D>();
            GameObject player = Body("Player", 20f);

            // Each one touches the wheel on the side it then rolls away from.
            MoveTo(player, -0.9f);
            Host.Step();
            Assert.False(body.isKinematic);
            Assert.Equal(4f, body.velocity.x);

            // The player is moved away without a step, so the next step ends its contact in the
            // same step that brings the TasEngel box in from the right, which is expected to give
            // -2.
            player.transform.position = new Vector3(20f, 0f, 0f);
            MoveTo(Body("TasEngel", 30f), wheel.transform.position.x + 0.9f, wheel.transform.position.y);
            Host.Step();
            Assert.Equal(-2f, body.velocity.x);

            // Touching a zemin box from below is expected to make the wheel kinematic again.
            MoveTo(Body("zemin", 40f), wheel.transform.position.x, wheel.transform.position.y - 0.9f);
            Assert.True(body.isKinematic);
        }

        [Fact]
        public void CollisionLogReleasesTheBodyAndPlaysSfxBrokenOnThePlayerOnly()
        {
            StartGame();
            GameObject log = Body("Untagged", 0f, 0f, false);
            log.AddComponent<CollisionLog>();
            var sfx = new GameObject("SfxBroken");
            sfx.transform.parent = log.transform;
            AudioSource broken = Sound(sfx, 2f);
            log.SetActive(true);
            Rigidbody2D body = log.GetComponent<Rigidbody2D>();

            // An Untagged box touching from the right leaves the log kinematic and its child's
            // clip silent; only a Player box, here from the left, is expected to release it and
            // play SfxBroken.
            MoveTo(Body("Untagged", 10f), 0.9f);
            Assert.True(body.isKinematic);
            Assert.False(broken.isPlaying);

            MoveTo(Body("Player", 20f), -0.9f);
            Assert.False(body.isKinematic);
            Assert.True(broken.isPlaying);
        }

        [Fact]
        public void DraggablePlaysBySpeedAfterOneSecondFadesOutAndPlaysOnce()
        {
            var sounds = new AudioSource[2];
            for (int i = 0; i < 2; i++)
            {
                // The crates sit 5 apart and move alike, so they never touch each other.
                GameObject go = Body("Untagged", 5f * i, 5f, false);
                go.GetComponent<Rigidbody2D>().velocity = new Vector2(2f, 0f);
                sounds[i] = Sound(go, 5f);
                go.AddComponent<Draggable>().PlayOnce = i == 1;
                go.SetActive(true);
            }

            Rigidbody2D body = sounds[0].GetComponent<Rigidbody2D>();
            Host.Step(40);
            Assert.False(sounds[0].isPlaying);

            Host.Step(15);
            Assert.True(sounds[0].isPlaying && sounds[1].isPlaying);

            // Stopping crate 0 is expected to fade it: still playing but below 0.7 after 0.5 s,
            // and silent 0.6 s later.
            body.velocity = Vector2.zero;
            Host.Step(25);
            Assert.True(sounds[0].isPlaying && sounds[0].volume < 0.7f);

            Host.Step(30);
            Assert.False(sounds[0].isPlaying);

            // Once its 5 s clip has played out the PlayOnce crate stays silent; the other plays again.
            Host.Step(250);
            body.velocity = new Vector2(2f, 0f);
            Host.Step();
            Assert.True(sounds[0].isPlaying && sounds[0].volume == 1f);
            Assert.False(sounds[1].isPlaying);
        }

        [Fact]
        public void HitablePlaysWhenAnObjectWithItsTagEntersOnly()
        {
            GameObject bell = Inactive("Bell");
            bell.AddComponent<BoxCollider2D>().isTrigger = true;
            AudioSource sound = Sound(bell, 2f);
            bell.AddComponent<Hitable>().HitObjectTag = "Ball";
            bell.SetActive(true);

            // The Rock box stays inside the bell, so the Ball's arrival forms a separate new pair,
            // and its OnTriggerEnter2D is the one expected to start the sound.
            MoveTo(Body("Rock", 10f), 0f);
            Assert.False(sound.isPlaying);

            MoveTo(Body("Ball", 10f), 0f);
            Assert.True(sound.isPlaying);
        }

        [Fact]
        public void StackablePlaysOnCollisionWithTheSameTagOnly()
        {
            GameObject crate = Body("Crate", 0f, 0f, false);
            AudioSource sound = Sound(crate, 2f);
            crate.AddComponent<Stackable>();
            crate.SetActive(true);
            Host.Step();

            // Each visitor overlaps the crate by 0.1, from opposite sides, and the two stay 1.8
            // apart; only the one sharing the crate's tag is expected to start the sound.
            MoveTo(Body("Rock", 10f), 0.9f);
            Assert.False(sound.isPlaying);

            MoveTo(Body("Crate", 10f), -0.9f);
            Assert.True(sound.isPlaying);
        }

        [Fact]
        public void FrustumCullingEnabledFollowsVisibility()
        {
            GameObject go = Inactive("Culled");
            FrustumCulling culling = go.AddComponent<FrustumCulling>();
            go.SetActive(true);

            // The visibility messages are sent directly to the object and reach the component
            // through SendMessage.
            go.SendMessage("OnBecameInvisible");
            Assert.False(culling.enabled);

            go.SendMessage("OnBecameVisible");
            Assert.True(culling.enabled);
        }

        [Fact]
        public void TargetObjectPistonTurnsTowardItsTargetAndYTakipFollowsItsHeight()
        {
            Transform target = Inactive("Target", 3f, 4f).transform;
            GameObject piston = Inactive("Piston");
            GameObject follower = Inactive("Follower", 10f, 1f);
            targetObject aim = piston.AddComponent<targetObject>();
            targetObject follow = follower.AddComponent<targetObject>();
            (aim.target, aim.piston, follow.target, follow.yTakip) = (target, true, target, true);
            piston.SetActive(true);
            follower.SetActive(true);

            Host.Step();
            target.position = new Vector3(-2f, 6f, 0f);
            Host.Step();

            // The target lying on the piston's local +y axis means the piston's up direction is
            // expected to point at it.
            Vector3 local = piston.transform.InverseTransformPoint(target.position);
            Assert.Equal(0f, local.x, 3);
            Assert.True(local.y > 0f);
            // The follower starts 3 below the target (1 against 4), and after the target rises to
            // 6 it is expected at 3, the same gap.
            Assert.Equal(3f, follower.transform.position.y, 3);
        }

        [Fact]
        public void CharacterRotateProbesFollowTheWormAndLieFlatOnFlatGround()
        {
            PlayChapter1();
            // The right touch zone held for 20 steps, then lifted.
            var touch = new Touch { position = new Vector2(600, 200), phase = TouchPhase.Began };
            Input.touches = new[] { touch };
            Host.Step(20);
            touch.phase = TouchPhase.Ended;
            Input.touches = new[] { touch };
            Host.Step(3);

            Assert.True(Worm.position.x > 1f);
            foreach ((string probe, float offset) in new[] { ("PlayerLeft", -0.4f), ("PlayerRight", 0.4f) })
            {
                Transform t = GameObject.Find(probe).transform;
                // Each probe is expected 0.4 to one side of the worm on x, at its height, with an
                // exact identity turn about z (z 0, w 1) on flat ground.
                Assert.Equal(Worm.position.x + offset, t.position.x, 2);
                Assert.Equal(Worm.position.y, t.position.y, 2);
                Assert.Equal((0f, 1f), (t.rotation.z, t.rotation.w));
            }

            // Over nothing the probes' rays hit only the worm, and no step throws.
            Worm.position = new Vector3(100f, 0.5f, 0f);
            // Printed gathers what the step writes to the console, and the test fails if that text
            // contains Exception.
            Assert.DoesNotContain("Exception", Printed(() => Host.Step()));
        }

        [Fact]
        public void DontDestroyOnLoadKeepsTheFirstRootAndDestroysTheDuplicate()
        {
            StartGame();
            GameObject first = GameObject.Find(GameManager.ENTRY_SCENE);
            GameManager manager = Manager;
            // Renamed so that only the reloaded scene's root answers to "Main".
            first.name = "First";

            SceneManager.LoadScene(GameManager.ENTRY_SCENE);
            Host.Step();

            // A Unity object converts to true only while it is not destroyed, so the renamed first
            // root survived. No object named after the entry scene means the reloaded root was
            // destroyed, and the manager instance is unchanged.
            Assert.True(first);
            Assert.Null(GameObject.Find(GameManager.ENTRY_SCENE));
            Assert.Same(manager, Manager);
        }
    }
}
