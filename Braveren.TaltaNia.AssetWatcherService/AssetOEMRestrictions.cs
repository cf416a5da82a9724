/*
 * Decides once, on first use of the class, whether the studio runs in OEM mode, and in that mode
 * holds allow lists of operator ids and sound effect names. The static constructor asks a CPixie
 * instance for the mode and then fills both lists, so every later query reads fixed data.
 * OperatorIsOEMRestricted and SoundEffectIsOEMRestricted return true only in OEM mode for an item
 * missing from its list. Outside OEM mode both queries return false and the lists stay empty.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Braveren.AppFramework;
using Braveren.TaltaNia.AssetDb;
using Braveren.Pixie;

namespace Braveren.TaltaNia.AssetWatcherService
{
    public static class AssetOEMRestrictions
    {
        /// <summary>
        /// Written only by the static constructor, so its value is fixed for the life of the
        /// process; false means nothing is restricted.
        /// </summary>
        static bool _OEM = false;
        /// <summary>
        /// Matched with List.Contains, so an id counts as allowed only if it equals one of the
        /// entries as OperatorId defines equality.
        /// </summary>
        static List<TaltaNia.OperatorId> _AllowedOEMIds = new List<TaltaNia.OperatorId>();
        /// <summary>
        /// Holds lower-cased names without extension, the same shape SoundEffectIsOEMRestricted
        /// turns a path into before it looks the name up.
        /// </summary>
        static List<string> _AllowedSEFiles = new List<string>();

        /// <summary>
        /// The runtime runs this once, before the first member access, so the queries below never
        /// see a half-built state.
        /// </summary>
        static AssetOEMRestrictions()
        {
            // The CPixie instance lives only for this one query; PixieInit comes before the call
            // and PixieFree after it.
            CPixie p = new CPixie();
            p.PixieInit();
            _OEM = p.IsStudioOEM();
            p.PixieFree();

            // Must come after _OEM is set, because both Init methods return at once when _OEM is
            // false; calling them earlier would leave the lists empty even in OEM mode.
            InitOEMIdList();
            InitOEMSEList();
        }

        /// <summary>
        /// Reports the mode read at class load; it doesn't change later.
        /// </summary>
        public static bool InOEMMode
        {
            get { return _OEM; }
        }

        /// <summary>
        /// _OEM is tested first, so outside OEM mode the list is never searched and every operator
        /// is unrestricted.
        /// </summary>
        public static bool OperatorIsOEMRestricted(TaltaNia.OperatorId id)
        {
            return _OEM && !_AllowedOEMIds.Contains(id);
        }

        /// <summary>
        /// Example: in OEM mode "C:\Sounds\Rain.WAV" becomes "rain", which is in the list, so the
        /// result is false; "C:\Sounds\Thunder.wav" becomes "thunder", which isn't, so it is
        /// restricted. Outside OEM mode the &amp;&amp; stops before the path is parsed, so even a
        /// null path returns false.
        /// </summary>
        public static bool SoundEffectIsOEMRestricted(string path)
        {
            return _OEM && !_AllowedSEFiles.Contains(Path.GetFileNameWithoutExtension(path).ToLower());
        }

        /// <summary>
        /// Fills the allowed operator ids; does nothing outside OEM mode. Each entry is built from
        /// three Guids. In most entries the first Guid is the same and the second and third Guids
        /// are equal to each other; in the entries near the end all three differ.
        /// </summary>
        private static void InitOEMIdList()
        {
            if (!_OEM)
                return;


            // Entries are only appended, and nothing removes them later, so this list is the
            // complete allow list for the process.
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("00000000-a9c0-41d4-b6d5-4b640dfc052c"), new Guid("00000000-a9c0-41d4-b6d5-4b640dfc052c")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-4142-6972-6c616e653100"), new Guid("48465803-5453-4142-6972-6c616e653100")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-4242-616c-6c6f6f6e0000"), new Guid("48465803-5453-4242-616c-6c6f6f6e0000")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-4242-6c6f-506965636573"), new Guid("48465803-5453-4242-6c6f-506965636573")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-4642-6c79-4f6666000000"), new Guid("48465803-5453-4642-6c79-4f6666000000")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-4742-6c61-427265616b00"), new Guid("48465803-5453-4742-6c61-427265616b00")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-5042-6167-655065656c00"), new Guid("48465803-5453-5042-6167-655065656c00")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-5342-6369-73736f727300"), new Guid("48465803-5453-5342-6369-73736f727300")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-5342-7069-646572000000"), new Guid("48465803-5453-5342-7069-646572000000")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-5742-6564-6742656c6c00"), new Guid("48465803-5453-5742-6564-6742656c6c00")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-5742-696c-644375726c00"), new Guid("48465803-5453-5742-696c-644375726c00")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-4250-616c-53706c697400"), new Guid("48465803-5453-4250-616c-53706c697400")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-4550-7261-736572000000"), new Guid("48465803-5453-4550-7261-736572000000")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-5050-6172-566f72746578"), new Guid("48465803-5453-5050-6172-566f72746578")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-5350-6372-6f6c6c320000"), new Guid("48465803-5453-5350-6372-6f6c6c320000")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-5750-6172-700000000000"), new Guid("48465803-5453-5750-6172-700000000000")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("48465803-5453-5252-6976-72446f6f7200"), new Guid("48465803-5453-5252-6976-72446f6f7200")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("fc07e0b6-707d-4659-944a-b5fe06671fb2"), new Guid("fc07e0b6-707d-4659-944a-b5fe06671fb2")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("aafc2c33-5d94-42a0-a87c-8720aaa3d682"), new Guid("aafc2c33-5d94-42a0-a87c-8720aaa3d682")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("9975ce3e-a107-4e5d-ac54-69988b6cfc91"), new Guid("9975ce3e-a107-4e5d-ac54-69988b6cfc91")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("fd2eed86-a94a-4231-8d97-860268981181"), new Guid("fd2eed86-a94a-4231-8d97-860268981181")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("8f5b33b6-5f78-4346-ba52-b5b9cc8f03c2"), new Guid("8f5b33b6-5f78-4346-ba52-b5b9cc8f03c2")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("afb19fb8-ac81-4390-a713-51aa76a14068"), new Guid("afb19fb8-ac81-4390-a713-51aa76a14068")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("55ca4d96-5202-4788-bc35-677674c89031"), new Guid("55ca4d96-5202-4788-bc35-677674c89031")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("35e7ce00-4872-11d0-90c3-0000e8ce8250"), new Guid("4e3ddc96-7cd6-4632-9c5d-88c727a9931a"), new Guid("4e3ddc96-7cd6-4632-9c5d-88c727a9931a")));

            // From here on the three Guids of an entry differ, so a match needs all three parts as
            // given.
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("1ca9dc47-aa00-4bf0-b933-c22f4d2aa9ca"), new Guid("f6275354-5b68-4098-980c-9c55382cbabf")));

            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("92983a6d-9bfe-4753-96a4-1c7a633ec8eb"), new Guid("48c61578-ba3d-1488-c466-78ed2176e421"), new Guid("181c1e99-dffd-4138-8322-8e4d77e062a4")));

            // These entries share their first two Guids and differ only in the third.
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("ed429700-4662-4c69-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("1d00d5a0-99ce-e4e8-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("223c99db-d913-cf0b-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("7896809e-b6a0-5a92-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("44c41490-277e-be61-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("470c0fc8-57fd-bc1b-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("dac2f79b-a106-3749-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("36d898de-2196-972e-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("b6128424-af26-d0c2-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("5a08eb61-2fb6-70a5-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("807a35eb-2a56-2ddc-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("6fb2635a-b367-1fd4-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("83a80c1f-33f7-bfb3-a36c-790b4e764b5d")));
            _AllowedOEMIds.Add(new TaltaNia.OperatorId(new Guid("de43a45f-212e-41fe-8ffb-0f0203d79579"), new Guid("56dc2c0d-98f9-4508-8dac-aea2f11b2229"), new Guid("e2a02a64-a310-8936-a36c-790b4e764b5d")));
        }

        /// <summary>
        /// Fills the allowed sound effect names; does nothing outside OEM mode.
        /// </summary>
        private static void InitOEMSEList()
        {
            if (!_OEM)
                return;

            // Names must be lower case and have no extension, because SoundEffectIsOEMRestricted
            // lowers the name and removes the extension before the lookup; an entry with
            // upper-case letters or an extension could never match.
            _AllowedSEFiles.Add("coldwind");
            _AllowedSEFiles.Add("gears");
            _AllowedSEFiles.Add("gulls");
            _AllowedSEFiles.Add("machinehum");
            _AllowedSEFiles.Add("rain");
            _AllowedSEFiles.Add("seawaves");
            _AllowedSEFiles.Add("windhowl");
        }
    }
}
