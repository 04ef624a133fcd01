using System;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Network;

namespace UnityLibrary.AssetBundles
{
    /// <summary>
    /// Предоставляет доступ к внешним AssetBundle
    /// </summary>
    public interface IAssetBundlesManager : IGuiDebug
    {
        /// <summary>
        /// Проверяет добавлен ли AssetBundle для загрузки.
        /// </summary>
        /// <param name="key">Ключ ассета</param>
        /// <returns>true если добавлен, false если нет</returns>
        bool ContainsAssetBundle(string key);

        /// <summary>
        /// Загрузить AssetBundle
        /// </summary>
        /// <param name="key">Ключ ассета</param>
        /// <param name="onLoaded">Делегат вызывается по окончании загрузки</param>
        /// <returns>IDownloadTransaction</returns>
        IDownloadTransaction LoadAssetBundle(string key, Action<AssetBundle> onLoaded);

        /// <summary>
        /// Загрузить AssetBundle-s
        /// </summary>
        /// <param name="keys">Ключи ассетов</param>
        /// <param name="onLoaded">Делегат вызывается по окончании загрузки</param>
        /// <returns>IDownloadTransaction</returns>
        IDownloadTransaction LoadAssetBundles(IEnumerable<string> keys, Action<IEnumerable<AssetBundle>> onLoaded);

        /// <summary>
        /// Возвращает AssetBundle
        /// </summary>
        /// <param name="key">Ключ ассета</param>
        /// <returns>AssetBundle или null</returns>
        AssetBundle GetAssetBundle(string key);

        /// <summary>
        /// Добавить AssetBundle для загрузки
        /// </summary>
        /// <param name="key">Ключ ассета</param>
        /// <param name="url">URL ассета</param>
        /// <param name="version">Версия ассета</param>
        /// <param name="group">Группа</param>
        /// <returns>true если ассет добавлен, false если ассет уже добалвен</returns>
        bool AddAssetBundle(string key, string url, uint version, string group = null);

        /// <summary>
        /// Удалить все AssetBundle-s не входящие в переданный список
        /// </summary>
        /// <param name="group">группа из которой нужно удалить AssetBundle-s</param>
        /// <param name="usedKeys">AssetBundle-s не попавшие в список удаляются</param>
        void RemoveAllExcept(string group, IEnumerable<string> usedKeys);

        /// <summary>
        /// Выгружает все загруженные AssetBundle-s
        /// </summary>
        void UnloadAll();

        /// <summary>
        /// Выгружает заданный AssetBundle. 
        /// </summary>
        /// <param name="key">Ключ ассета</param>
        void Unload(string key);

        /// <summary>
        /// Возвращает максимальное кол-во AssetBundle-s, которые могут быть подготовлены заранее.
        /// </summary>
        int MaxPreloadedAssetBundlesCount { get; }

        /// <summary>
        /// Установка AssetBundle-s, которые нужно подгружать фоном, если сеть не мобильная или включено подключение через мобильную сеть
        /// </summary>
        /// <param name="keys">Ключи AssetBundle-s которые будут установлены</param>
        void SetPreloadedAssetBundles(IEnumerable<string> keys);

        /// <summary>
        /// Проверяет был ли скачан AssetBundle
        /// </summary>
        /// <param name="key">Ключ ассета</param>
        /// <returns>true если AssetBundle уже скачан, false если не уже скачан</returns>
        bool IsAssetBundleCached(string key);

        /// <summary>
        /// Проверка на предмет загрузки AssetBundle
        /// </summary>
        /// <param name="key">Ключ ассета</param>
        /// <returns>true если AssetBundle загружается в данный момент, false если AssetBundle не загружается</returns>
        bool IsAssetBundleLoading(string key);

        /// <summary>
        /// true если предзагрузка AssetBundle-s через мобильную сеть разрешена, false если предзагрузка AssetBundle-s через мобильную сеть запрещена
        /// </summary>
        bool IsPreloadingEnabledViaCarrierDataNetwork { get; }

        /// <summary>
        /// Возвращает true если предзагрузка AssetBundle-s разрешена, false если предзагрузка AssetBundle-s запрещена
        /// </summary>
        bool IsPreloadingEnabled { get; }

        /// <summary>
        /// Установка AssetBundle-s, которые необходиму для работы
        /// </summary>
        /// <param name="keys">Ключи AssetBundle-s которые обязательны к загрузке</param>
        void SetRequiredAssetBundles(IEnumerable<string> keys);
    }
}
