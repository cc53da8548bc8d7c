/*
 * Holds an exhibit's item and description ids, filled by field name through Set.
 */
using System;
using UnityEngine;

namespace Localization {
  [Serializable]
  public class ExhibitDescription {
    public string id;

    public string itemId;
    public string descriptionId;

    /// <summary>
    /// Hashed from id on every read, not cached.
    /// </summary>
    public int intId { get { return Animator.StringToHash(id); } }

    public ExhibitDescription(string id) {
      this.id = id;
    }

    public void Set(string fieldId, string value) {
      // Unknown field names are ignored.
      switch (fieldId) {
        case "Item":
          itemId = value;
          break;
        case "Description":
          descriptionId = value;
          break;
      }
    }
  }
}
