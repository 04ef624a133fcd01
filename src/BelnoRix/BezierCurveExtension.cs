using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BelnoRix
{
	public static class BezierCurveExtension
	{
		/// <summary>
		/// Lower limit on the step of GetDistantPoint so the walk always moves along the curve.
		/// </summary>
		public static float highestPrecision = 1e-6f;

		/// <summary> Получение точки, которая находится на определенном от текущей точки расстоянии.
		/// Пример использования, нужен для формирования массива путевых точек, с заданным расстоянием между ними. </summary>
		/// <param name="curve">Кривая, на которой находится вычисляемая точка.</param>
		/// <param name="from">Отправная точка, от которой будем вычислять новую точку.</param>
		/// <param name="dist">Дистанция, которая должна быть между точками.</param>
		/// <param name="delta">Точность, с которой должна быть достигнута целевая дистанция между точками.</param>
		/// <returns> Значение параметра t, для искомой точки. </returns>
		public static float GetRemotedPoint(this BezierCurve curve, float from, float dist, float delta)
		{
			// ложим точность
			delta = Mathf.Max(delta, 0.001f);

			// входные значения проверки на валидность
			if (from < 0 || from > 1 || Mathf.Abs(dist) < delta)
			{
				// Distances under the tolerance are treated as no move.
				return -1f;
			}

			// установка дефолтного значения для left
			float left = from;

			// установка дефолтного значения для right в зависимости от направления
			float right = dist >= 0 ? 1 : 0;

			// получение точки на кривой в соответствии с from
			Vector3 fromPoint;
			fromPoint = curve.GetPointAt(left);

			// модуль из заданной дистанции
			float dif = Mathf.Abs(dist);

			// цикл бинарного поиска
			while (true)
			{
				// вычисление параметра t нвовой точки
				float middle = Mathf.Min(left, right) + (Mathf.Abs(right - left) / 2f);

				// получение точки на кривой по новому параметру t и вычисление получивщейся дистанции
				float distMiddle = Vector3.Distance(fromPoint, curve.GetPointAt(middle));

				// если полученная точка находится в пределах установленной дельты то эта точка является искомой
				if (Mathf.Abs(dif - distMiddle) <= delta)
				{
					return middle;
				}
				// если новая точка далее чем нужно
				else if (distMiddle > dif + delta)
				{
					// Too far, so the far end moves in.
					right = middle;
				}
				else
				{
					// получение вспомогательной правой точки
					float distRight = Vector3.Distance(fromPoint, curve.GetPointAt(right));

					// если вспомогательная точка находится в пределах установленной дельты то эта точка является искомой
					if (Mathf.Abs(dif - distRight) <= delta)
					{
						return right;
					}
					// если разница между векторами левой и правой точек слишком мала или новая точка найдена слишком близко от заданой точки 
					else if (Mathf.Abs(right - left) < 0.000001f || distRight < dif)
					{
						return -1f;
					}

					if (distMiddle > dif)
					{
						right = middle;
					}
					else
					{
						left = middle;
					}
				}
			}
		}

		public static float GetDistantPoint(this BezierCurve curve, float from, float distance, float precision)
		{
			Vector3 pos;
			return GetDistantPoint(curve, from, distance, precision, out pos);
		}

		/// <summary>
		/// Walks the curve in small steps, summing chord lengths until the wanted distance is
		/// reached; wraps past 0 or 1.
		/// </summary>
		public static float GetDistantPoint(this BezierCurve curve, float from, float distance, float precision, out Vector3 distantPosition)
		{
			// passed distance
			float points = 0;
			// normalize starting point param
			float start = Normalize01(from);

			// distance modulus
			float maxDistance = Mathf.Abs(distance);

			// precision to have an effective speed
			float delta = Mathf.Max(Mathf.Abs(precision), highestPrecision);

			// Negative distance walks backward along the curve.
			if (distance < 0f)
			{
				delta = -delta;
			}

			// get starting point (sync)
			Vector3 currentPos = curve.GetPointAt(start);

			// proceed approximate distance summarizing
			while (maxDistance - points > precision)
			{
				// update interation parameter
				start = Normalize01(start + delta);
				// update next point
				Vector3 nextPos = curve.GetPointAt(start);

				// increase passed distance
				points += Vector3.Distance(currentPos, nextPos);

				currentPos = nextPos;
			}

			// return gotten position anyway (do try to get the maximum close)
			distantPosition = currentPos;
			// May overshoot by up to one step's chord length.
			return start;
		}

		/// <summary> Get value of t in [0,1] range </summary>
		public static float Normalize01(float t)
		{
			// Wraps any t into the 0..1 range; example 1.25 gives 0.25 and -0.25 gives 0.75.
			if (t > 0f)
			{
				return t - Mathf.Floor(t);
			}
			// Zero and negative whole numbers map to 1, not 0.
			return 1f + (t - Mathf.Ceil(t));
		}

		/// <summary>
		/// Получение параметра t ближайшей точки кривой к заданной позиции для интервала(t0, t1)
		/// с указанной точностью. Точность задаёт шаг между проверяемыми точками в единицах длины кривой.
		/// Значения NaN в случае, если полученный результат некорректен.
		/// </summary>
		/// <param name="curve">Входная кривая</param>
		/// <param name="position">Позиция, для которой проверяется точка</param>
		/// <param name="precision">Точность проверки (шаг по кривой). Должна быть больше нуля</param>
		/// <param name="t0">t стартовой точки проверки</param>
		/// <param name="t1">t конечной точки проверки</param>
		public static float GetClosestPoint(this BezierCurve curve, Vector3 position, float precision = 1f, float t0 = 0, float t1 = 1f)
		{
			// если входные параметры невалидны, возвращаем NaN
			if (curve == null || t1 < t0 || precision <= 0)
			{
				return float.NaN;
			}

			// стартовый t кривой
			float t = t0;

			// дельта для хода на каждой итерации
			float delta = precision / curve.length;

			// дельта не должна быть выше единицы, иначе результат бесполезен
			if (delta <= 0 || delta > 1f)
			{
				return float.NaN; // тоже нам не подходит
			}

			// гарантированно большое значение для дистанции
			// (для того чтобы первая проверенная точка стала ближайшей)
			float minDistance = float.MaxValue;

			// вычисленное t
			float interpolatedT = float.NaN;

			// Пока t не попал на t1, проверяем расстояние между точкой из входных параметров и точкой из кривой
			while (t <= t1)
			{
				// Получение расстояния между входной позицией и точкой кривой
				var distance = Vector3.Distance(position, curve.GetPointAt(t));

				// Если полученное расстояние меньше текущего, обновляем своеобразный "рекорд"
				if (minDistance > distance)
				{
					minDistance = distance;
					interpolatedT = t;
				}
				// Шагаем по кривой
				t += delta;
			}

			return interpolatedT;
		}

		/// <summary>
		/// Получение массива точек, находящихся на кривой в интервале от t0 до t1 с шагом precision.
		/// </summary>
		/// <param name="curve">Входная кривая</param>
		/// <param name="precision">длина шага между точками</param>
		/// <param name="t0">t стартовой точки</param>
		/// <param name="t1">t конечной точки</param>
		public static List<Vector3> GetPoints(this BezierCurve curve, float precision = 1f, float t0 = 0, float t1 = 1f)
		{
			float t = t0;
			//переводим длина шага в относительную единицу
			float delta = Mathf.Sign(t1 - t0) * precision / curve.length;

			List<Vector3> res = new List<Vector3>();

			// добавляем точки пока t не достигнет t1
			while (t0 < t1 && t < t1 || t0 > t1 && t > t1)
			{
				res.Add(curve.GetPointAt(t));
				t += delta;
			}
			// добавляем последнюю точку
			res.Add(curve.GetPointAt(t1));
			return res;
		}

		public static List<Vector3> GetPointsClosed(this BezierCurve curve, float precision = 1f, float t0 = 0, float t1 = 1f, bool ascending = true)
		{
			// current t
			float t = t0;

			// calculate delta from sync
			float delta = Mathf.Abs(precision / (curve.length * (t1 - t0)));
			if (!ascending)
			{
				delta = -Mathf.Abs(delta);
			}

			List<Vector3> res = new List<Vector3>();

			// add iterated trajeactory points until t reach t1
			while ((ascending && t < t1) || (!ascending && (t0 > t1 ? (t > t1 && t <= t0) : (t <= t0 || t > t1))))
			{
				// get curve-point position
				res.Add(curve.GetPointAt(t));
				// update iteration step
				t = ascending ? t + delta : Normalize01(t + delta);
			}
			// add finish trajeactory point
			res.Add(curve.GetPointAt(t1));
			return res;
		}

		/// <summary>
		/// Fills the list with points every dt of t, running the given number of full laps before
		/// stopping past t_end.
		/// </summary>
		public static void GenerateWaypoints(this BezierCurve curve, float t_start, float t_end, float dt, int lapCount, ref List<Vector3> waypoints)
		{
			// The caller's list is reused and its old points are dropped.
			waypoints.Clear();

			float t = t_start;
			float t1;
			var laps = lapCount;
			while (true)
			{
				waypoints.Add(curve.GetPointAt(t));

				t1 = t;
				t = Normalize01(t + dt);

				if (laps <= 0)
				{
					bool failed0 = dt > 0 && ((t_start < t_end && t > t_end) || (t_start > t_end && t > t_end && t < t_start));
					bool failed1 = dt < 0 && ((t_start > t_end && t < t_end) || (t_start < t_end && t < t_end && t > t_start));
					bool failed2 = t_start == t_end;
					if (failed0 || failed1 || failed2)
					{
						break;
					}
				}
				else if ((dt > 0 && t1 < t_start && t >= t_start) || (dt < 0 && t1 > t_start && t <= t_start))
				{
					--laps;
				}
			}
		}
	}
}
