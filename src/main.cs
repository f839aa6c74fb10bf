/*
 * Captures, reapplies and compares a ped's outfit through game native calls, and adds small
 * helpers for INI files, the current character's name and weapon counts. GetCurrentClothes reads
 * eleven component slots and three prop slots of the player's ped into a Clothes object.
 * SetClothes writes the same slot numbers back onto any ped, and DoClothesMatch compares a stored
 * Clothes against a fresh read. The INI helpers load the file again on every call and keep no
 * state between calls. The weapon counters make one native query per hash in an enum list.
 */
using System.Reflection;
using GTA;
using GTA.Native;
using MadMilkman.Ini;

namespace TheCharacterClothesMod
{
    /// <summary>
    /// Holds one outfit as plain int slots, with no behaviour of its own beyond zeroing them.
    /// </summary>
    public class Clothes
    {
        /// <summary>
        /// Each Id is the drawable or prop index of one slot and each TextureId is its texture.
        /// DoClothesMatch compares every public field here by reflection, so a new field is
        /// compared automatically. It is only captured or applied if GetCurrentClothes and
        /// SetClothes are extended for it.
        /// </summary>
        public int headId, beardId, hairId, torsoId, legsId, handsId, footId, masksId, extraParts1Id, extraParts2Id, auxilaryPartsId,
            headTextureId, beardTextureId, hairTextureId, torsoTextureId, legsTextureId, handsTextureId, footTextureId,
            masksTextureId, extraParts1TextureId, extraParts2TextureId, auxilaryPartsTextureId,
            hatId, glassesId, earsId, hatTextureId, glassesTextureId, earsTextureId;

        /// <summary>
        /// Starts every slot at index 0 with texture 0.
        /// </summary>
        public Clothes()
        {
            headId = 0;
            beardId = 0;
            hairId = 0;
            torsoId = 0;
            legsId = 0;
            handsId = 0;
            footId = 0;
            masksId = 0;
            extraParts1Id = 0;
            extraParts2Id = 0;
            auxilaryPartsId = 0;
            headTextureId = 0;
            beardTextureId = 0;
            hairTextureId = 0;
            torsoTextureId = 0;
            legsTextureId = 0;
            handsTextureId = 0;
            footTextureId = 0;
            masksTextureId = 0;
            extraParts1TextureId = 0;
            extraParts2TextureId = 0;
            auxilaryPartsTextureId = 0;
            hatId = 0;
            glassesId = 0;
            earsId = 0;
            hatTextureId = 0;
            glassesTextureId = 0;
            earsTextureId = 0;
        }
    }

    class Utilities
    {
        /// <summary>
        /// Handed to LogWriter.WriteToLog with each log entry this class writes.
        /// </summary>
        private static Script script;

        public static Clothes GetCurrentClothes()
        {
            Clothes clothes = new Clothes();

            // Only the player's character is read, whereas SetClothes accepts any ped.
            Ped playerPed = Game.Player.Character;

            int playerHandle = playerPed.Handle;

            // Component slots 0 to 6 and 8 to 11 are read, and slot 7 is not part of the set. Each
            // field's slot number here must equal the one SetClothes writes for that field, or a
            // saved set would be reapplied to the wrong slot.
            clothes.headId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 0);
            clothes.beardId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 1);
            clothes.hairId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 2);
            clothes.torsoId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 3);
            clothes.legsId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 4);
            clothes.handsId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 5);
            clothes.footId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 6);
            clothes.extraParts1Id = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 8);
            clothes.extraParts2Id = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 9);
            clothes.masksId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 10);
            clothes.auxilaryPartsId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, playerHandle, 11);

            clothes.headTextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 0);
            clothes.beardTextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 1);
            clothes.hairTextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 2);
            clothes.torsoTextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 3);
            clothes.legsTextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 4);
            clothes.handsTextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 5);
            clothes.footTextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 6);
            clothes.extraParts1TextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 8);
            clothes.extraParts2TextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 9);
            clothes.masksTextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 10);
            clothes.auxilaryPartsTextureId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, playerHandle, 11);

            // Props have their own numbering, 0 to 2, separate from the component slots above.
            clothes.hatId = Function.Call<int>(Hash.GET_PED_PROP_INDEX, playerHandle, 0);
            clothes.glassesId = Function.Call<int>(Hash.GET_PED_PROP_INDEX, playerHandle, 1);
            clothes.earsId = Function.Call<int>(Hash.GET_PED_PROP_INDEX, playerHandle, 2);

            clothes.hatTextureId = Function.Call<int>(Hash.GET_PED_PROP_TEXTURE_INDEX, playerHandle, 0);
            clothes.glassesTextureId = Function.Call<int>(Hash.GET_PED_PROP_TEXTURE_INDEX, playerHandle, 1);
            clothes.earsTextureId = Function.Call<int>(Hash.GET_PED_PROP_TEXTURE_INDEX, playerHandle, 2);

            return clothes;
        }

        public static void SetClothes(Ped ped, Clothes clothesToSet)
        {
            // Applies each drawable with its texture and palette 0, using the same slot numbers
            // GetCurrentClothes reads, so a set captured there reproduces the same outfit here.
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 0, clothesToSet.headId, clothesToSet.headTextureId, 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 1, clothesToSet.beardId, clothesToSet.beardTextureId, 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 2, clothesToSet.hairId, clothesToSet.hairTextureId, 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 3, clothesToSet.torsoId, clothesToSet.torsoTextureId, 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 4, clothesToSet.legsId, clothesToSet.legsTextureId, 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 5, clothesToSet.handsId, clothesToSet.handsTextureId, 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 6, clothesToSet.footId, clothesToSet.footTextureId, 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 8, clothesToSet.extraParts1Id, clothesToSet.extraParts1TextureId, 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 9, clothesToSet.extraParts2Id, clothesToSet.extraParts2TextureId, 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 10, clothesToSet.masksId, clothesToSet.masksTextureId, 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 11, clothesToSet.auxilaryPartsId, clothesToSet.auxilaryPartsTextureId, 0);
            // Props are set through their own native with the prop slot, index and texture,
            // following the same slot mapping as the capture.
            Function.Call(Hash.SET_PED_PROP_INDEX, ped.Handle, 0, clothesToSet.hatId, clothesToSet.hatTextureId, true);
            Function.Call(Hash.SET_PED_PROP_INDEX, ped.Handle, 1, clothesToSet.glassesId, clothesToSet.glassesTextureId, true);
            Function.Call(Hash.SET_PED_PROP_INDEX, ped.Handle, 2, clothesToSet.earsId, clothesToSet.earsTextureId, true);
        }

        /// <summary>
        /// GetCurrentClothes makes a new set on every call, so the sets are compared slot by slot
        /// and not by reference. A missing set never matches.
        /// </summary>
        public static bool DoClothesMatch(Clothes clothes)
        {
            bool DoTheyMatch = false;
            // A new read of the player's outfit is taken for every comparison, so the result
            // reflects the outfit at the moment of the call.
            Clothes currentClothes = GetCurrentClothes();
            bool sameSlots = clothes != null;

            // GetFields returns the public instance fields, so all 28 slot values are compared as
            // boxed ints by value. Once sameSlots is false the && short-circuits, so GetValue is
            // never called on a null set. For example, if only torsoId differs, sameSlots turns
            // false at that field and stays false for every field after it.
            foreach (FieldInfo field in typeof(Clothes).GetFields())
            {
                sameSlots = sameSlots && field.GetValue(currentClothes).Equals(field.GetValue(clothes));
            }

            if (!sameSlots)
            {
                DoTheyMatch = false;
            }

            if (sameSlots)
            {
                DoTheyMatch = true;
            }

            return DoTheyMatch;
        }

        public static bool DoesINIHaveSection(string filePath, string section)
        {
            bool contains = false;

            // The file is parsed anew on each call. The result is true only when the loaded
            // sections contain one with this name.
            IniFile ini = new IniFile();

            ini.Load(filePath);


            if (ini != null)
            {
                if (ini.Sections.Contains(section)) contains = true;
                else contains = false;
            }
            
            return contains;
        }

        public static string GetCurrentCharacterName()
        {
            string name = "";

            // Compares the player's model against the three story characters, and any other model
            // leaves the name empty. The three checks cannot overlap, so their order does not
            // change the result.
            if (Game.Player.Character.Model == PedHash.Michael)
                name = "Michael";
            if (Game.Player.Character.Model == PedHash.Trevor)
                name = "Trevor";
            if (Game.Player.Character.Model == PedHash.Franklin)
                name = "Franklin";

            return name;
        }

        public static string GetValueFromIni(string path, string key)
        {
            string value = string.Empty;

            IniFile iniFile = new IniFile();

            // The file is parsed anew on each call, and nothing is cached between lookups.
            iniFile.Load(path);

            if (iniFile != null)
            {
                if (iniFile.Sections.Count > 0)
                {
                    // The loop searches every section rather than stopping at the first hit, so
                    // when several sections hold the key, the last one's value is returned. Each
                    // section lacking the key logs its own entry. For example, with three sections
                    // and the key in one, two entries are logged even though a value is found.
                    foreach (IniSection section in iniFile.Sections)
                    {
                        if (section.Keys.Contains(key)) value = section.Keys[key].Value;
                        else LogWriter.WriteToLog("Key was not found in -> " + path, true, script, null);
                    }
                    
                }
            }
            else
            {
                LogWriter.WriteToLog("Could not load value from -> " + path, true, script, null);
            }

            // Stays empty when the file has no sections or no section holds the key.
            return value;
        }

        /// <summary>
        /// Weapon hashes counted by GetBigWeaponCount. The uint base lets values above int.MaxValue
        /// be written as literals.
        /// </summary>
        private enum BigWeapons : uint
        {
            AssaultSMG = 0xEFE7E2DF, CombatPDW = 0x0A3D4D34, AssaultRifle = 0xBFEFFF6D, CarbineRifle = 0x83BF0278,
            AdvancedRifle = 0xAF113F99,  CompactRifle = 0x624FE830, MG = 0x9D07F764, CombatMG = 0x7FD62962,
            PumpShotgun = 0x1D073A89, SawnOffShotgun = 0x7846A318, AssaultShotgun = 0xE284C527, BullpupShotgun = 0x9D61E50F,
            DoubleBarrelShotgun = 0xEF951FBB, SniperRifle = 0x05FC3C11, HeavySniper = 0x0C472FE2, GrenadeLauncher = 0xA284510B,
            GrenadeLauncherSmoke = 0x4DD2DC56, RPG = 0xB1CA77B1, Minigun = 0x42BF8A85, FireExtinguisher = 0x060EC506,
            SpecialCarbine = 0xC0A3098D, BullpupRifle = 0x7F229F94, HomingLauncher = 0x63AB0442, Firework = 0x7F7497E5,
            Musket = 0xA89CB99E, MarksmanRifle = 0xC734385A, HeavyShotgun = 0x3AABBBAA, Gusenberg = 0x61012683,
            Railgun = 0x6D544C99
        }

        /// <summary>
        /// Weapon hashes counted by GetSmallWeaponCount. A weapon listed in neither enum adds to
        /// neither count.
        /// </summary>
        private enum SmallWeapons : uint
        {
            Pistol = 0x1B06D571, CombatPistol = 0x5EF9FEC4, APPistol = 0x22D8FE39, Pistol50 = 0x99AEEB3B,
            FlareGun = 0x47757124, MarksmanPistol = 0xDC4DB296, Revolver = 0xC1B3C3D1, MicroSMG = 0x13532244,
            SMG = 0x2BE6766B, StunGun = 0x3656C8C1, SNSPistol = 0xBFD21232, HeavyPistol = 0xD205520E, 
            VintagePistol = 0x083839C4, MachinePistol = 0xDB1AA450
        }

        public static int GetWeaponCount(Ped ped)
        {
            int count = 0;

            // Walks every WeaponHash value with one native query each. Unarmed is left out, so a
            // ped holding no weapons gives 0.
            foreach (WeaponHash weapon in System.Enum.GetValues(typeof(WeaponHash)))
            {
                // GetHashCode turns the enum value into the int argument the native call receives.
                bool hasWeapon = Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON, ped.Handle, weapon.GetHashCode(), false);
                if (hasWeapon && weapon != WeaponHash.Unarmed)
                    count++;
            }

            return count;
        }

        public static int GetBigWeaponCount(Ped ped)
        {
            int count = 0;

            // Each listed hash the ped has adds exactly 1, so the result ranges from 0 to the
            // number of enum members.
            foreach (BigWeapons weapon in System.Enum.GetValues(typeof(BigWeapons)))
            {
                bool hasWeapon = Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON, ped.Handle, weapon.GetHashCode(), false);
                if (hasWeapon)
                    count++;
            }

            return count;
        }

        public static int GetSmallWeaponCount(Ped ped)
        {
            int count = 0;

            // Same counting as GetBigWeaponCount, applied to the SmallWeapons list.
            foreach (SmallWeapons weapon in System.Enum.GetValues(typeof(SmallWeapons)))
            {
                bool hasWeapon = Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON, ped.Handle, weapon.GetHashCode(), false);
                if (hasWeapon)
                    count++;
            }

            return count;
        }
    }


}
