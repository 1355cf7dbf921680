/*
 * Moves Kapi and this object slowly downward and turns both Cark wheels in opposite directions
 * while sure is at least 6. Each differently named KucukTas-tagged object entering the trigger
 * adds 2 to sure. About six seconds of motion then subtracts the elapsed time from sure again.
 */
using MelviNor.NinjaWorm.Core;
using System.Collections.Generic;
using UnityEngine;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Bölüm1'in son engelindeki hareketleri kontrol eder
    /// </summary>
    public class Bolum1SonEngel : MonoBehaviour
    {
        public List<string> KucukTaslar;
        public Transform Kapi;
        public Transform[] Cark;
        private float timer;
        private float sure = .1f;
        private void Awake()
        {
            KucukTaslar = new List<string>();
        }
        private void FixedUpdate()
        {
            // sure starts at 0.1, so three distinct stones give 6.1 and start the motion. Once
            // timer passes 6, sure drops back to about 0.1 and the motion stops until more stones
            // arrive.
            if (sure >= 6)
            {
                timer += Time.deltaTime;
                if (timer >= 6)
                {
                    sure -= timer;
                    timer = 0;
                }

                Vector3 KapiPos = Kapi.transform.position;
                Vector3 KapiPosChanged = Kapi.transform.position;
                Vector3 BaglantiTasPos = transform.position;
                
                BaglantiTasPos.y -= 0.5f; KapiPosChanged.y--;
                // Lerp at 0.01 toward a point one unit below moves Kapi 0.01 per step, and this
                // object moves 0.005 per step toward a point half a unit below.
                Kapi.transform.position = Vector3.Lerp(KapiPos, KapiPosChanged, 0.01f);
                gameObject.transform.position = Vector3.Lerp(transform.position, BaglantiTasPos, 0.01f);

                Cark[1].transform.Rotate(0, 0, 0.4f);
                Cark[0].transform.Rotate(0, 0, -0.4f);
            }
        }
        private void OnTriggerEnter2D(Collider2D nesne)
        {
            // Names are stored, not objects, so each name counts once and a second object with the
            // same name adds nothing.
            if (nesne.gameObject.tag == "KucukTas" && !KucukTaslar.Contains(nesne.gameObject.name))
            {
                KucukTaslar.Add(nesne.gameObject.name); sure += 2f;
            }
        }
    }
}
