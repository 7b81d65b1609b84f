using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Object = System.Object;

namespace GameCore.Tools
{
    public static class Utils
    {
        #region String Utils

        /// <summary>
        /// Как string.Format, только более читабельно
        /// </summary>
        /// <param name="txt">text with {0} and {1} and etc.</param>
        /// <param name="args">objects objects objects objects</param>
        /// <returns>Formatted text</returns>
        public static string FormatX(this string txt, params object[] args)
        {
            return string.Format(txt, args);
        }

        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool NotIsNullOrEmpty(this string text)
        {
            return !string.IsNullOrEmpty(text);
        }

        #endregion

        #region List Utils
        /// <summary>
        /// Fisher–Yates shuffle. The int Range upper bound is exclusive, so k falls in 0..n and an
        /// element may stay in place.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = UnityEngine.Random.Range(0, n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Value types are never null, so for them the item is always added.
        /// </summary>
        public static void AddNotEmpty<T>(this IList<T> list, T item)
        {
            if (item == null) 
                return;
            
            list.Add(item);
        }
        #endregion

        #region Transform Utils
        /// <summary>
        /// Destroy is deferred to the end of the frame. DetachChildren makes childCount drop to 0
        /// at once, so same-frame code doesn't see the dying children.
        /// </summary>
        public static void DestroyChildren(this Transform transform)
        {
            // Walks backwards so each index stays valid while children are removed.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
            }
            transform.DetachChildren();
        }
        #endregion

        #region Memoize
        /// <summary>
        /// Запоминает результат вычисления лямбда-выражения и возвращает его в последующем обращении
        /// </summary>
        /// <typeparam name="R">Тип возвращаемого выражением значения</typeparam>
        /// <param name="f">само выражение</param>
        /// <returns>Функция, которая возвращает запомненный результат выполнения лямбда-выражения (чтобы сохранить его использование в LINQ запросах)</returns>
        public static Func<R> Memoize<R>(this Func<R> f)
        {
            // Captured by the closure, so each Memoize call gets its own cache.
            R v = default(R);
            bool hasValue = false;
            return () =>
            {
                if (!hasValue)
                {
                    // The flag is set before f runs. If f throws, or calls this memoized function
                    // again, later calls return default(R) and f is not retried.
                    hasValue = true;
                    v = f();
                }
                return v;
            };
        }

        /// <summary>
        /// Запоминает функцию и возвращает уже запомненный результат, если параметры не менялись 
        /// </summary>
        /// <typeparam name="T">Параметры</typeparam>
        /// <typeparam name="TU">Тип возвращаемого функцией значения</typeparam>
        /// <param name="f">Саму функция</param>
        /// <returns>Оригинальная функция f, упакованная в тесктуру прекомпилированного кэша</returns>
        public static Func<T, TU> Memoize<T, TU>(this Func<T, TU> f)
        {
            // Keys are never evicted, so the cache grows with every distinct argument. A null key
            // makes the dictionary throw, and results are cached only after f returns.
            var dict = new Dictionary<T, TU>();
            return a => 
            {
                TU retVal;
                if (dict.TryGetValue(a, out retVal))
                    return retVal;
                retVal = f(a);
                dict.Add(a, retVal);
                return retVal;
            };
        }
        #endregion

        #region GameObject Utils
        /// <summary>
        /// The path is relative to a Resources folder under "Prefabs/". A missing prefab leaves obj
        /// null before Instantiate.
        /// </summary>
        public static GameObject LoadPrefab(String name)
        {
            var fullName = String.Format("Prefabs/{0}", name);
            var obj = Resources.Load(fullName, typeof(GameObject));

            return UnityEngine.Object.Instantiate(obj) as GameObject;
        }

        /// <summary>
        /// Returns null when the prefab is missing or does not instantiate as a GameObject.
        /// GetComponent also returns null when T is not on it.
        /// </summary>
        [CanBeNull]
        public static T LoadPrefabComponent<T>(String name) where T : Component
        {
            var fullName = String.Format("Prefabs/{0}", name);
            var obj = Resources.Load(fullName, typeof(GameObject));
            if (obj == null) return null;

            var gameObject = UnityEngine.Object.Instantiate(obj) as GameObject;
            if (gameObject == null) return null;

            return gameObject.GetComponent<T>();
        }
        #endregion

        // Функция находит ближайший элемент из коллекции к переменной ()
        public static float ClosestTo([NotNull] this IList<float> collection, double target)
        {
            // Expects a non-empty list sorted ascending. Only then are the first and last elements
            // the bounds for out-of-range targets. An empty list throws here.
            if (collection[0] > target)
            {
                // Будут возвращаться крайние значения коллекции
                return collection[0];
            }
            if (collection[collection.Count - 1] < target)
            {
                // Будут возвращаться крайние значения коллекции
                return collection[collection.Count - 1];
            }

            // ближайший элемент
            double ret = 0;
            // максимально допустимое значение разницы
            double min = double.MaxValue;
            // проверяемая разница
            double val = 0;

            // перебираем все элементы в коллекции и находим ближайший
            for (int i = 0; i < collection.Count; i++)
            {
                // проверяемая разница между проверяемым элементом и искомым
                val = Math.Abs(collection[i] - target);
                // здесь все просто: если разница меньше минимально допустимой, то присваем
                // минимальной допустимой разнице разницу элемента и заполняем возвращаемое
                // значение проверяемым элементом.
                if (min > val)
                {
                    // The strict comparison keeps the first of equally close items. For {1, 4, 6}
                    // and target 5, both 4 and 6 are 1 away and 4 is returned.
                    min = val;
                    ret = collection[i];
                }
            }
            return (float) ret;
        }
    }
}
