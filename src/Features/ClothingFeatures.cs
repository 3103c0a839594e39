/*
 * Reads which clothing styles, colours, hats and glasses the player's current model accepts, and
 * puts chosen ones on the player ped. Load fills a ClothingChoices for each component plus two
 * prop counts, and caches them by model hash. The menu reads Part, PropCount and Current, then
 * calls Apply or ApplyProp. Props are counted by putting each one on and reading it back, which
 * changes what the ped wears, so the hat and glasses have to be restored afterwards. A native that
 * throws switches texture counting or prop support off for the rest of the run through
 * _textureCountWorks and _propsWork.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GTA;
using GTA.Native;
using GTA.value;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Features {
    internal sealed class ClothingFeatures {
        readonly PlayerFeatures _player;
        /// <summary>
        /// Keyed by engine component id and filled by Load; a component whose read threw has no
        /// entry, so Part returns null for it.
        /// </summary>
        readonly Dictionary<int, ClothingChoices> _parts = new Dictionary<int, ClothingChoices>();
        /// <summary>
        /// Index 0 holds the hat count and 1 the glasses count, matching the prop slot ids.
        /// </summary>
        readonly int[] _propCounts = new int[2];
        bool _loaded;
        int _model;
        bool _textureCountWorks = true;
        bool _propsWork = true;
        bool _noneLogged;

        public ClothingFeatures(PlayerFeatures player) {
            _player = player;
        }

        // what the player can wear with their current model, read again only when the model
        // changes. Every style and colour is checked as valid before it is kept.
        public bool Load(Ped me) {
            int model = me.Model.Hash;
            // Returns false without rereading when the cached data already belongs to this model.
            if (_loaded && model == _model) { return false; }
            _loaded = true;
            _model = model;
            // Cleared before rereading, so a component that now throws keeps no entry from the
            // previous model.
            _parts.Clear();

            var report = new List<string>();
            PedComponentCollection component = me.Skin.Component;
            foreach (ClothingSlot slot in ClothingSlot.Components) {
                try {
                    GTA.value.PedComponent part = component[(GTA.PedComponent)slot.Id];
                    int available = part.AvailableModels;
                    // A texture count of 0, which is what follows once the native has failed,
                    // makes every drawable of the part skipped.
                    ClothingChoices choices = ClothingChoices.Read(available,
                        d => TextureCount(me, slot.Id, d),
                        (d, t) => part.isValid(d, t));
                    _parts[slot.Id] = choices;
                    report.Add(Short(slot) + " " + choices.Styles.Count + "/" + available + (choices.HasChoice ? "" : " (no choice)"));
                }
                catch (Exception ex) {
                    report.Add(Short(slot) + " failed (" + ex.Message + ")");
                }
            }
            foreach (ClothingSlot slot in ClothingSlot.Props) {
                int count = CountProps(me, slot.Id);
                // A failed clear in CountProps has zeroed both counts; the count it returns is not kept then.
                _propCounts[slot.Id] = _propsWork ? count : 0;
                report.Add(Short(slot) + " " + _propCounts[slot.Id]);
            }
            Log.Write("Clothing: model 0x" + model.ToString("X8", CultureInfo.InvariantCulture) + ": " + string.Join(", ", report.ToArray()));
            return true;
        }

        public ClothingChoices Part(int component) {
            ClothingChoices choices;
            return _parts.TryGetValue(component, out choices) ? choices : null;
        }

        public int PropCount(int prop) {
            return prop >= 0 && prop < _propCounts.Length ? _propCounts[prop] : 0;
        }

        public bool Has(ClothingSlot slot) {
            // A component needs more than one option to count, while a prop slot needs only one
            // prop because taking it off is also a choice.
            return slot.IsProp ? PropCount(slot.Id) > 0 : Part(slot.Id) is ClothingChoices c && c.HasChoice;
        }

        // index into the player's own styles and colours of what they wear here
        public void Current(Ped me, int component, out int styleIndex, out int textureIndex) {
            styleIndex = 0;
            textureIndex = 0;
            ClothingChoices choices = Part(component);
            if (choices == null) { return; }
            GTA.value.PedComponent part = me.Skin.Component[(GTA.PedComponent)component];
            // An outfit that Load did not keep leaves both indexes at 0.
            int s = choices.StyleIndexOf(part.ModelIndex);
            if (s < 0) { return; }
            styleIndex = s;
            // A colour missing from the kept list gives -1 from IndexOf, which is raised to the
            // first colour.
            textureIndex = Math.Max(0, choices.TextureIndexOf(s, part.TextureIndex));
        }

        public bool Apply(Ped me, int component, int styleIndex, int textureIndex, bool styleChanged) {
            ClothingChoices choices = Part(component);
            int drawable;
            int texture;
            if (choices == null || !choices.TryGet(styleIndex, textureIndex, styleChanged, out drawable, out texture)) { return false; }
            GTA.value.PedComponent part = me.Skin.Component[(GTA.PedComponent)component];
            // Validity is checked again when applying, because the kept lists were read when the
            // model was loaded.
            if (!part.isValid(drawable, texture)) {
                Log.Write("Clothing: component " + component + " drawable " + drawable + " texture " + texture + " skipped, not valid now");
                return false;
            }
            part.Change(drawable, texture);
            return true;
        }

        // list index of the prop worn in this slot, 0 being none
        public int CurrentProp(Ped me, int prop) {
            int count = PropCount(prop);
            if (count == 0) { return 0; }
            return ClothingChoices.PropListIndex(me.Skin.GetPropIndex((PedProp)prop), count);
        }

        // counts the props the ped takes in this slot, then puts back the hat and glasses
        // worn before
        int CountProps(Ped me, int prop) {
            // Once prop support is off, every slot counts 0 and the ped is left untouched.
            if (!_propsWork) { return 0; }
            int hat = -1;
            int glasses = -1;
            try {
                hat = me.Skin.GetPropIndex(PedProp.Hat);
                glasses = me.Skin.GetPropIndex(PedProp.Glasses);
                if (!_noneLogged) {
                    _noneLogged = true;
                    // Logged only on the first count of the run.
                    Log.Write("Clothing: props read hat " + hat + ", glasses " + glasses + " before trying them");
                }
                PedSkin skin = me.Skin;
                return ClothingChoices.CountProps(
                    i => { skin.SetPropIndex((PedProp)prop, i); return skin.GetPropIndex((PedProp)prop) == i; });
            }
            catch (Exception ex) {
                _propsWork = false;
                Log.Write("Clothing: props unavailable, hats and glasses hidden: " + ex.Message);
                return 0;
            }
            finally {
                // Runs after a normal return; skipped after a thrown exception, because _propsWork
                // is already false by then.
                if (_propsWork) { ClearProps(me, hat, glasses); }
            }
        }

        // takes all props off the ped and puts back the given hat and glasses, unless they are none
        void ClearProps(Ped me, int hat, int glasses) {
            try {
                Function.Call("CLEAR_ALL_CHAR_PROPS", me);
                if (!ClothingChoices.PropIsNone(hat)) { me.Skin.SetPropIndex(PedProp.Hat, hat); }
                if (!ClothingChoices.PropIsNone(glasses)) { me.Skin.SetPropIndex(PedProp.Glasses, glasses); }
            }
            catch (Exception ex) {
                _propsWork = false;
                // Both counts are zeroed, which makes Has report both prop slots as empty.
                _propCounts[0] = 0;
                _propCounts[1] = 0;
                Log.Write("Clothing: CLEAR_ALL_CHAR_PROPS failed, hats and glasses hidden: " + ex.Message);
            }
        }

        public void ApplyProp(Ped me, int prop, int listIndex) {
            int count = PropCount(prop);
            if (count == 0) { return; }
            int value = ClothingChoices.PropFromList(listIndex, count);
            if (value >= 0) {
                me.Skin.SetPropIndex((PedProp)prop, value);
                return;
            }
            // Taking one prop off clears all props, so the other slot's current prop is read first
            // and passed on to be put back.
            int other = me.Skin.GetPropIndex((PedProp)(1 - prop));
            // For the hat slot (0) the hat gets -1 and the glasses keep their old value; for
            // glasses (1) it is the other way round.
            ClearProps(me, prop == 0 ? -1 : other, prop == 1 ? -1 : other);
        }

        // normal clothes and no hat or glasses
        public void ResetOutfit() {
            _player.DefaultOutfit();
            Ped me = GameHelpers.PlayerPed();
            // Props are cleared only while prop natives still work.
            if (me != null && _propsWork) { ClearProps(me, -1, -1); }
        }

        // a native that faults turns the count off for the rest of the run
        int TextureCount(Ped me, int component, int drawable) {
            if (!_textureCountWorks) { return 0; }
            try {
                return Function.Call<int>("GET_NUMBER_OF_CHAR_TEXTURE_VARIATIONS", me, component, drawable);
            }
            catch (Exception ex) {
                _textureCountWorks = false;
                Log.Write("Clothing: GET_NUMBER_OF_CHAR_TEXTURE_VARIATIONS failed: " + ex.Message);
                return 0;
            }
        }

        static string Short(ClothingSlot slot) {
            // Every key starts with "clothing.", so clothing.hat is logged as hat.
            return slot.Key.Substring("clothing.".Length);
        }
    }
}
