/*
 * Plays a two-stage coin reward animation using a pool of coin objects. AddCoins flies one coin
 * from a configured source to a destination. That coin then goes back to the pool, the burst
 * effect plays, and coinCount coins scatter outward in a ring before each flies on to
 * destination2. Every flight runs through MoveCoin, which eases position along an AnimationCurve,
 * interpolates scale and spins the coin. Coins are children of this object tracked in coinsPool,
 * taken by GetCoins and handed back by LeaveCoin; the burst reports through onFirstCoinAdded when
 * the first coin lands and onFinished when the last does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;


namespace BelnoRix
{
    public class CoinsFlyView : MonoBehaviour
    {
        #region inner types

        /// <summary>
        /// Per-source settings for the first flight; AddCoins picks the entry whose SourceType
        /// matches, and its Destination, Speed1 and CoinScale1 replace destination1, speed1 and
        /// coinScale1.
        /// </summary>
        [Serializable]
        public class CoinsSource
        {
            [SerializeField]
            private PlayerCoinsSource sourceType;

            [SerializeField]
            private Transform transform;

            [SerializeField]
            private Transform destination;
            [SerializeField]
            private float speed1 = 1f;
            [SerializeField]
            private float coinScale1 = .2f;

            public PlayerCoinsSource SourceType
            {
                get { return sourceType; }
            }

            public Transform Transform
            {
                get { return transform; }
            }

            public Transform Destination
            {
                get { return destination; }
            }
            public float Speed1
            {
                get { return speed1; }
            }
            public float CoinScale1
            {
                get { return coinScale1; }
            }
        }

        #endregion

        [SerializeField]
        private GameObject coinPrefab;
        [SerializeField]
        private Transform destination1;
        [SerializeField]
        private Transform destination2;

        /// <summary>
        /// Each curve multiplies a flight's speed by its value at the fraction of distance already
        /// covered; speedGraph1 drives the first flight, speedGraph2 the burst outward and
        /// speedGraph3 the final flight to destination2.
        /// </summary>
        [SerializeField]
        private AnimationCurve speedGraph1 = new AnimationCurve(new Keyframe[2] { new Keyframe(0f, 0f), new Keyframe(1, 1) });
        [SerializeField]
        private AnimationCurve speedGraph2 = new AnimationCurve(new Keyframe[2] { new Keyframe(0f, 0f), new Keyframe(1, 1) });
        [SerializeField]
        private AnimationCurve speedGraph3 = new AnimationCurve(new Keyframe[2] { new Keyframe(0f, 0f), new Keyframe(1, 1) });

        [SerializeField]
        private int coinCount = 10;
        [SerializeField]
        private float speed1 = 1f;
        [SerializeField]
        private float speed2 = 1f;
        [SerializeField]
        private float speed3 = 1f;
        /// <summary>
        /// Each burst coin travels a random distance in this range from the burst point.
        /// </summary>
        [SerializeField]
        private float explodeDistMin = .5f;
        [SerializeField]
        private float explodeDistMax = 1f;
        /// <summary>
        /// Scales per stage: the first flight goes from coinScale1 to coinScale2, the burst from
        /// coinScale3 to coinScale45, and the final flight from coinScale45 to coinScale6.
        /// </summary>
        [SerializeField]
        private float coinScale1 = .2f;
        [SerializeField]
        private float coinScale2 = 1f;
        [SerializeField]
        private float coinScale3 = .5f;
        [SerializeField]
        private float coinScale45 = 1f;
        [SerializeField]
        private float coinScale6 = .5f;
        /// <summary>
        /// Degrees per second, applied about each of MoveCoin's three rotation axes.
        /// </summary>
        [SerializeField]
        private float rotationSpeed = 10;
        /// <summary>
        /// Local z spacing between burst coins, so coin i sits at -i * coinDiameter and the ring
        /// draws in a fixed depth order.
        /// </summary>
        [SerializeField]
        private float coinDiameter = 10;


        [SerializeField]
        private List<CoinsSource> coinsSources = new List<CoinsSource>();
        [SerializeField]
        private Effect boomCoinsEffect;

        /// <summary>
        /// Maps every coin this view created to whether it is in use; the pool only grows, and
        /// LeaveCoin ignores objects not in it.
        /// </summary>
        private readonly Dictionary<GameObject, bool> coinsPool = new Dictionary<GameObject, bool>();

        #region unity methods

        void Awake()
        {
            this.Check(() => coinPrefab);
            this.Check(() => destination1);
            this.Check(() => destination2);
            this.Check(() => boomCoinsEffect != null);

            // Prewarms the pool: creates coinCount coins, then releases them at once so they are
            // inactive and free for the first burst.
            var coins = GetCoins(coinCount);
            foreach (var coin in coins)
            {
                LeaveCoin(coin);
            }
        }
        #endregion

        public void AddCoins(long sumCoins, PlayerCoinsSource coinsSource, Action onFirstCoinAdded, Action onFinished)
        {
            if (coinPrefab != null)
            {
                // A matching entry with a null Transform still supplies its destination, speed and
                // scale; only the start point falls back to this object.
                var source = coinsSources.Find(x => x.SourceType == coinsSource);
                Transform sourceTransform;
                if (source != null && source.Transform != null)
                    sourceTransform = source.Transform;
                else
                {
                    Debug.LogWarning(string.Format("CoinController failed to get source transform for '{0}'", coinsSource));
                    sourceTransform = transform;
                }

                // Only one coin makes the first flight; the burst coins are taken from the pool
                // later, in MoveCoins1.
                StartCoroutine(MoveCoins1(sourceTransform, source != null ? source.Destination : destination1, GetCoins(1).FirstOrDefault(), source != null ? source.Speed1 : speed1, source != null ? source.CoinScale1 : coinScale1, onFirstCoinAdded, onFinished));
            }
            else
                onFinished.SendEvent();
        }



        /// <summary>
        /// Returns count coins marked in use, reusing free ones first and instantiating the
        /// shortfall; with 3 free coins and count 10, the 3 are reused and 7 are created. Returns
        /// null when count is zero or negative.
        /// </summary>
        private IEnumerable<GameObject> GetCoins(int count)
        {
            if (count <= 0)
                return null;
            var result = coinsPool.Where(p => !p.Value).Select(d => d.Key).Take(count).ToList();

            var numExisting = result.Count();
            foreach (var coin in result)
            {
                coinsPool[coin] = true;
            }

            for (; numExisting < count; ++numExisting)
            {
                var newCoin = Instantiate(coinPrefab);
                // New coins become children of this view, so the local z set in MoveCoins1 and
                // MoveCoins2 is relative to it.
                newCoin.transform.parent = this.transform;

                newCoin.transform.ResetLocal();

                result.Add(newCoin);
                coinsPool.Add(newCoin, true);
            }
            return result;
        }

        private IEnumerator MoveCoins1(Transform source, Transform destination, GameObject coin, float speed1, float coinScale1, Action addFirstCoin, Action onFinished)
        {
            if (coin != null)
            {
                yield return new WaitForEndOfFrame();
                coin.transform.position = source.position;
                // The coin is placed at the source in world space, then its local z is zeroed,
                // keeping it on this view's plane whatever depth the source has.
                coin.transform.localPosition = new Vector3(coin.transform.localPosition.x, coin.transform.localPosition.y, 0);
                coin.transform.localScale = Vector3.one * coinScale1;

                coin.SetActive(true);
                yield return StartCoroutine(MoveCoin(destination != null ? destination.position : destination1.position, coin.transform, speed1, speedGraph1, coinScale1, coinScale2));

                // The flying coin is released before GetCoins is called for the burst, so it can
                // be reused as one of the burst coins.
                LeaveCoin(coin);

                if (boomCoinsEffect != null)
                    boomCoinsEffect.Play();
                MoveCoins2(destination, coinScale1, GetCoins(coinCount), addFirstCoin, onFinished);
            }
        }
        private void LeaveCoin(GameObject coin)
        {
            // Null coins and objects not created by this view are ignored.
            if (coin == null || !coinsPool.ContainsKey(coin))
                return;
            coin.SetActive(false);
            coinsPool[coin] = false;
        }

        private void MoveCoins2(Transform destination, float coinScale1, IEnumerable<GameObject> coins, Action addFirstCoin, Action onFinished)
        {
            // restCount is shared by every coin's callback: the first coin to finish still sees
            // the full count and fires addFirstCoin, and the one that brings it to 0 fires
            // onFinished; with 10 coins the first arrival sees 10 and the tenth drops it to 0.
            var restCount = coins.Count();
            for (int i = 0, iend = coins.Count(); i < iend; ++i)
            {
                if (coins.ElementAt(i) != null)
                {
                    var coin = coins.ElementAt(i);
                    coin.transform.localPosition = new Vector3(coin.transform.localPosition.x, coin.transform.localPosition.y, -i * coinDiameter);

                    // Angles are spread evenly around the circle: with 10 coins, coin i gets 36 *
                    // i degrees.
                    StartCoroutine(MoveCoins3(destination != null ? destination.position : destination1.position, 360f * i / (coins.Count() * 1f), coinScale1, coin,
                        () =>
                        {
                            if (restCount == coins.Count())
                                addFirstCoin.SendEvent();
                            restCount--;
                            if (restCount <= 0)
                                onFinished.SendEvent();
                        }));
                }
            }
        }
        private IEnumerator MoveCoins3(Vector3 from, float angle, float coinScale1, GameObject coin, Action onFinished)
        {
            coin.SetActive(true);

            // Keeps the coin's z, set from coinDiameter in MoveCoins2, and moves it to the burst
            // point in x and y.
            coin.transform.position = new Vector3(from.x, from.y, coin.transform.position.z);
            coin.transform.localScale = Vector3.one * coinScale1;
            
            var explodeDist = UnityEngine.Random.Range(explodeDistMin, explodeDistMax);
            // Angle 0 points along +y and angles grow toward +x, because sine gives the x offset
            // and cosine the y offset; at 90 degrees with distance 0.8 the target is 0.8 to the
            // right.
            var dest = from + new Vector3(explodeDist * Mathf.Sin(angle * Mathf.Deg2Rad), explodeDist * Mathf.Cos(angle * Mathf.Deg2Rad), 0);
            
            // Speed scales with distance, so every burst coin takes about explodeDistMax / speed2
            // seconds before the curve is applied; with explodeDistMax 1 and speed2 1, distances
            // 0.5 and 1 both give about one second.
            yield return StartCoroutine(MoveCoin(dest, coin.transform, Vector3.Distance(from, dest) * speed2 / (explodeDistMax), speedGraph2, coinScale3, coinScale45));
            // The burst leg ends at coinScale45, which is also where this final leg starts, so the
            // scale does not jump between legs.
            yield return StartCoroutine(MoveCoin(destination2.position, coin.transform, speed3, speedGraph3, coinScale45, coinScale6));

            LeaveCoin(coin);

            onFinished.SendEvent();
        }
        /// <summary>
        /// Moves a coin in x and y to destination, stopping once it is within 0.001; scale follows
        /// the fraction of distance covered, from startScale to endScale.
        /// </summary>
        private IEnumerator MoveCoin(Vector3 destination, Transform coin, float speed, AnimationCurve graph, float startScale, float endScale)
        {
            var rotationAxis1 = UnityEngine.Random.onUnitSphere;
            var rotationAxis2 = UnityEngine.Random.onUnitSphere;
            // The third axis is perpendicular to the first two, giving a tumble about three
            // directions.
            var rotationAxis3 = Vector3.Cross(rotationAxis1, rotationAxis2);
            // The destination takes the coin's current z, so flights stay on the coin's depth
            // layer and distances are measured in x and y only.
            destination = new Vector3(destination.x, destination.y, coin.position.z);

            var startPos = coin.position;
            var totalS = Vector3.Distance(startPos, destination);
            var currS = 0f;

            coin.localScale = Vector3.one * startScale;

            while (true)
            {
                // This check comes before any division, so a coin already at the destination exits
                // without evaluating currS / totalS with a zero totalS.
                if (Vector3.Distance(destination, coin.position) < 0.001f)
                    break;
                yield return new WaitForEndOfFrame();
                // Where the curve gives 0, as the defaults do at fraction 0, the coin moves at the
                // plain speed so it does not stall.
                var step = Time.deltaTime * speed * graph.Evaluate(currS / totalS);
                if (Mathf.Approximately(step, 0f))
                    step = Time.deltaTime * speed;
                // MoveTowards never overshoots, so the last step lands exactly on the destination
                // and ends the loop.
                coin.position = Vector3.MoveTowards(coin.position, destination, step);
                coin.localScale = Vector3.one* Mathf.Lerp(startScale, endScale, currS / totalS);
                coin.rotation *= Quaternion.AngleAxis(rotationSpeed * Time.deltaTime, rotationAxis1);
                coin.rotation *= Quaternion.AngleAxis(rotationSpeed * Time.deltaTime, rotationAxis2);
                coin.rotation *= Quaternion.AngleAxis(rotationSpeed * Time.deltaTime, rotationAxis3);
                // Progress is measured from the start point and feeds both the curve and the scale
                // lerp on the next frame.
                currS = Vector3.Distance(startPos, coin.position);
            }
        }
    }
}
