/*
 * Collects the custom effect packs found by an ACME scan into named groups of SpecialEffect. For
 * each item it keeps the AbsolutePath metadata. On Done it reads that pack file through
 * CustomEffects, turns each entry into a SpecialEffect carrying the item's enabled state, sorts
 * the entries and appends them to the group for the pack's id. Done always returns true, so this
 * sink never stops the scan early.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using NFX;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.AssetsLoader;
using SelleVan.NVResources;

namespace SelleVan.AssetsManager
{
  internal sealed class CustomEffectCreator : AcmeMetadataSinkBase
  {
    private IList<string> _packPaths = new List<string>();
    private readonly Dictionary<string, IList<SpecialEffect>> _specialEffectGroups = new Dictionary<string, IList<SpecialEffect>>();

    /// <summary>
    /// Not cleared by New, so an item with no AbsolutePath reloads the previous item's pack on
    /// Done.
    /// </summary>
    private string _currentPackPath;

    private const int VideoTransition1PackId = 110;

    /// <summary>
    /// Set by SetEnabled, which the scan calls just before Done, and copied onto every effect built
    /// in that Done.
    /// </summary>
    private bool _canUse;

    #region SpecialEffectGroupsによるDictionaryの値を読み取る

    public Dictionary<string, IList<SpecialEffect>> SpecialEffectGroups
    {
      get { return _specialEffectGroups; }
    }

    #endregion

    #region override function

    public override void SetMetadata(string identify, object value)
    {
      if (AcmeMetadataSinkBase.IdentifyMatch(identify, "AbsolutePath"))
      {
        _currentPackPath = Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
      }
    }

    public override void New(Guid guid)
    {
    }

    public override bool Done()
    {
      if (!string.IsNullOrEmpty(_currentPackPath))
      {
        var packs = new CustomEffects();
        var group = packs.ReadEffectsFrom(_currentPackPath);
        // A pack that fails to load is skipped, and returning true keeps the scan going.
        if (group == null)
        {
          return true;
        }
        var manager = new EffectManagerClass();
        IList<SpecialEffect> effects = new List<SpecialEffect>();
        foreach (var customEffect in group.CustomEffects)
        {
          var effect = this.GetSpecialEffect(manager, customEffect);
          effect.CanUse = _canUse;
          this.AddToGroup(effects, effect, group);
        }
        // Only pack id 110 maps to a named group, so every other pack lands under the empty-string
        // key, merged with other such packs.
        var groupName = GetGroupNameByPackId(group.MetaInfo.PackId);
        IList<SpecialEffect> existing;
        // New effects are appended after an existing group's entries, so a merged list is sorted
        // only within each pack's batch.
        if (_specialEffectGroups.TryGetValue(groupName, out existing))
        {
          foreach (var e in effects)
          {
            existing.Add(e);
          }
        }
        else
        {
          _specialEffectGroups.Add(groupName, effects);
        }
      }
      return true;
    }

    public override void SetEnabled(bool enabled)
    {
      _canUse = enabled;
    }

    #endregion

    /// <summary>
    /// Insertion sort by the category's position in the pack's Categories list, then by name
    /// ignoring case. The new effect goes before the first entry it does not follow. For example,
    /// with Categories [A, B] and list [B:x], a new A:y stops at index 0 and goes first. A category
    /// not in the list has index -1 and sorts ahead of all listed ones.
    /// </summary>
    private void AddToGroup(IList<SpecialEffect> effects, SpecialEffect se, EffectGroup eg)
    {
      int sIndex = eg.MetaInfo.Categories.IndexOf(se.SubGroupName);
      int count = effects.Count;
      int index = 0;
      for (; index < count; index++)
      {
        int i = eg.MetaInfo.Categories.IndexOf(effects[index].SubGroupName);
        if (sIndex < i || sIndex == i && String.Compare(se.Name, effects[index].Name, StringComparison.OrdinalIgnoreCase) <= 0)
        {
          break;
        }
      }
      effects.Insert(index, se);

    }

    private SpecialEffect GetSpecialEffect(IEffectManager em, CustomEffect ce)
    {
      SpecialEffect effect = new SpecialEffect(
          ce.Name,
          EffectLoader.GetEffectType(em, ce.Guid),
          ce.Guid,
          int.Parse(ce.SubId, NumberStyles.Integer, CultureInfo.InvariantCulture),
          true,
          true);
      effect.ThumbnailSource = new FrameSource(ce.Thumbnail.Uri);
      effect.PropertySet = new Dictionary<int, object>();
      foreach (var prop in ce.Properties)
      {
        object propContent = null;
        switch (prop.Type)
        {
          // Path properties are resolved against the folder that holds the pack file.
          case "path":
            propContent = Path.Combine(Path.GetDirectoryName(_currentPackPath), prop.Content);
            break;
          case "enum":
            propContent = Convert.ToInt32(prop.Content, CultureInfo.InvariantCulture);
            break;
        }
        // Property types other than path and enum are stored as null, and a repeated Index makes
        // Dictionary.Add throw.
        effect.PropertySet.Add(int.Parse(prop.Index, NumberStyles.Integer, CultureInfo.InvariantCulture), propContent);
      }
      effect.SubGroupName = ce.Category;
      return effect;
    }

    internal static int CompareByName(EffectAsset first, EffectAsset second)
    {
      return 1;
    }

    private static String GetGroupNameByPackId(Int32 id)
    {
      if (id == VideoTransition1PackId)
      {
        return Strings.AssetsManagerGroupTransitionPack1;
      }
      return String.Empty;
    }
  }
}
