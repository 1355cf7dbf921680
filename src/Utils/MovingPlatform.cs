/*
 * Moves this object each physics step between its start position and MovePosition at speed units
 * per second. It can also flip the spin of linked ObjectRotators to match its direction. With
 * Elevantor2 set, it heads to the end while basili is true and back to the start otherwise.
 * Without it, it travels to the end, then back unless stop is set, and repeats. With Elevator set,
 * it switches itself off after one return. _polarity records the direction as +1 toward the end,
 * -1 back and 0 on arrival.
 */
using MelviNor.NinjaWorm.Core;
using UnityEngine;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Hareket alanının kontrolü ve taşıma arasındaki mesafeyi kontrol eder
    /// </summary>
    public class MovingPlatform : MonoBehaviour
    {
        public GameObject[] ReleatedObjectRotaters;
        public bool Reversable; // Bu sefer Eliptik Büyük objenin hareket yönü
        public bool Elevator;
        public bool Elevantor2; // Elevator Objesine basınca çalışacak ikinci dikey bir hareket olacak.
        public float speed;
        public bool stop;
        public Transform MovePosition;
        public bool basili;
        private Vector3 StartPosition;
        private Vector3 EndPosition;
        private bool OnTheMove;

        /// <summary>
        /// Each rotator's Speed as read in Awake. Reversable scales these originals rather than the
        /// current speeds, so repeated flips never compound.
        /// </summary>
        private float[] _relatedObjectRotatorsSpeed;

        private Polarities _polarity;
        private void Awake()
        {
            GetDefaultsRelatedObjects();

            StartPosition = transform.position;
            // MovePosition is read only here, so moving it later does not change the route.
            EndPosition = MovePosition.position;
        }
        private void GetDefaultsRelatedObjects()
        {
            if (ReleatedObjectRotaters != null)
            {
                _relatedObjectRotatorsSpeed = new float[ReleatedObjectRotaters.Length];

                for (int i = 0; i < ReleatedObjectRotaters.Length; i++)
                {
                    _relatedObjectRotatorsSpeed[i] = ReleatedObjectRotaters[i].GetComponent<ObjectRotator>().Speed;
                }
            }
        }
        private void FixedUpdate()
        {
            float step = speed * Time.deltaTime;
            if (Elevantor2)
            {
                if (basili)
                {
                    _polarity = Polarities.Positive;
                    transform.position = Vector3.MoveTowards(transform.position, EndPosition, step);
                }
                else if(!basili)
                {
                    _polarity = Polarities.Negative;
                    transform.position = Vector3.MoveTowards(transform.position, StartPosition, step);
                }

                // Only x and y are compared. Exact equality works because MoveTowards lands
                // exactly on its target once it is within one step.
                if (transform.position.x == EndPosition.x && transform.position.y == EndPosition.y)
                {
                    _polarity = Polarities.Neutral;
                }
                else if (transform.position.x == StartPosition.x && transform.position.y == StartPosition.y)
                {
                    _polarity = Polarities.Neutral;
                }

            } else {
                // OnTheMove false means the platform is heading to the end point; true means it is
                // returning.
                if (!OnTheMove)
                {
                    _polarity = Polarities.Positive;
                    transform.position = Vector3.MoveTowards(transform.position, EndPosition, step);
                }
                else if (OnTheMove && !stop)
                {
                    // Reached only while stop is false, so stop holds a returning platform in
                    // place. If stop is set on arrival, the platform stays at the end point.
                    _polarity = Polarities.Negative;
                    transform.position = Vector3.MoveTowards(transform.position, StartPosition, step);                    
                }

                // The OnTheMove checks let each end flip the direction only once per arrival.
                if (transform.position.x == EndPosition.x && transform.position.y == EndPosition.y && !OnTheMove)
                {
                    _polarity = Polarities.Neutral;
                    OnTheMove = true;
                }
                else if (transform.position.x == StartPosition.x && transform.position.y == StartPosition.y && OnTheMove)
                {
                    // An Elevator platform stops after one trip to the end and back.
                    // ObjectTrigger's UpdateRelatedObjects is one caller that can enable it again.
                    if (Elevator)
                    {
                        gameObject.GetComponent<MovingPlatform>().enabled = false;
                    }
                    _polarity = Polarities.Neutral;
                    OnTheMove = false;
                }
            }

            if (Reversable)
            {
                ReverseRelatedObjectRotaters();
            }
        }
        private void ReverseRelatedObjectRotaters()
        {
            for (int i = 0; i < ReleatedObjectRotaters.Length; i++)
            {
                // For example, an original Speed of 90 becomes 90 while heading to the end, -90
                // while returning and 0 on arrival. Every entry needs an ObjectRotator and a saved
                // speed.
                ReleatedObjectRotaters[i].GetComponent<ObjectRotator>().Speed = _relatedObjectRotatorsSpeed[i] * (int)_polarity;
            }
        }
    }
}
