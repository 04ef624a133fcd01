/*
 * Describes one asset bundle entry by key, url and version, which is saved and loaded through the
 * serializer and drawn as a one-line debug label. Load reads the three values into locals first.
 * It commits them, along with an id derived from the key, only in a success handler registered
 * with the serializer, so a failed read leaves the record unchanged. The nested Info gives
 * read-only access to the live fields.
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;

namespace BelnoRix
{
    public sealed class AssetBundleRecord : BaseNamedRecord<AssetBundleRecord, AssetBundleRecord.Info>, IGuiDebug, IDataSerializable
    {
        /// <summary>
        /// Version used when none is set or the loaded data has no version entry.
        /// </summary>
        const uint DefaultVersion = 0u;

        [SerializeField]
        string key;
        [SerializeField]
        string url = string.Empty;
        [SerializeField]
        uint version = DefaultVersion;

        /// <summary>
        /// The width is replaced by the measured label width on each UpdateGui call; the height
        /// stays 20.
        /// </summary>
        Vector2 guiSizeHint = new Vector2(300f, 20f);

        const string SerializationName = "AssetBundleRecord";
        const string KeyName = "key";
        const string AccetBundlePathName = "assetBundlePath";
        const string VersionName = "version";

        public AssetBundleRecord()
        {
            info = new Info(this);
        }

        #region IDataSerializable implementation

        bool IDataSerializable.IsArray { get { return false; } }

        bool IDataSerializable.Save(IDataSerializer serializer)
        {
            // Each write folds its result into ok by ref, so the save reports failure if any write
            // fails, but all three writes are still attempted.
            return serializer.Save(SerializationName, s =>
                {
                    var ok = true;
                    serializer.WriteToSerializer(KeyName, key, ref ok);
                    serializer.WriteToSerializer(AccetBundlePathName, url, ref ok);
                    serializer.WriteToSerializer(VersionName, version, ref ok);
                    return ok;
                });
        }

        public bool Load(IReadDataSerializer serializer)
        {
            return serializer.Load(SerializationName, s =>
                {
                    var ok = true;
                    string temp_key = serializer.ReadFromSerializer<string>(KeyName, ref ok);
                    // The path and version are optional: if either is absent, or an earlier read
                    // failed, it falls back to an empty string or DefaultVersion. For example,
                    // data holding only a key loads as url "" and version 0.
                    string temp_accetBundlePath = ok && serializer.ContainsKey(AccetBundlePathName) ?
                        serializer.ReadFromSerializer<string>(AccetBundlePathName, ref ok) : string.Empty;
                    uint temp_version = ok && serializer.ContainsKey(VersionName) ?
                        serializer.ReadUIntFromSerializer(VersionName, ref ok) : DefaultVersion;
                    if (ok)
                    {
                        // The fields change only when the serializer runs this handler; with ok
                        // false, no handler is registered and the old values stay.
                        ok = serializer.AddTrSuccessHandler(
                            () =>
                            {
                                key = temp_key;
                                id = IdGenerator.ConvertKeyToId(key);

                                url = temp_accetBundlePath;
                                version = temp_version;
                            });
                        
                    }
                    return ok;
                });
        }

        #endregion

        #region IGuiDebug implementations

        Vector2 IGuiDebug.GuiSizeHint
        {
            get
            {
                return guiSizeHint;
            }
        }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            var guiContent = new GUIContent();
            guiContent.text = string.Format("'{0}'>{1}) name = '{2}'; url = '{3}; version = {4}",
                key,
                id,
                name,
                !string.IsNullOrEmpty(url) ? url : "---",
                version);
            // Stores the rounded-up text width so the next GuiSizeHint read fits this label.
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }

        #endregion

        public class Info : BaseNamedRecord<AssetBundleRecord, Info>.Info
        {
            /// <summary>
            /// Info reads the record's fields on each access, so it reflects values committed by a
            /// later Load.
            /// </summary>
            public Info(AssetBundleRecord record) : base(record) { }

            public string Key { get { return record.key; } }
            public string Url { get { return record.url; } }
            public uint Version { get { return record.version; } }
        }
    }
}
