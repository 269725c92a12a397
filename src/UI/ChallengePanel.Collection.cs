using System.Collections.Generic;
using UnityEngine;
using WeekendDropsUI.Models;

namespace WeekendDropsUI.UI
{
    public partial class ChallengePanel
    {
        /// <summary>The templates of every collection item not yet donated, for the stash scan.</summary>
        public List<string> CollectionTemplateIds()
        {
            var ids = new List<string>();
            if (_collection?.Sets == null) return ids;
            foreach (var set in _collection.Sets)
            {
                if (set?.Items == null) continue;
                foreach (var item in set.Items)
                    if (item != null && !item.Donated && !string.IsNullOrEmpty(item.TemplateId) && !ids.Contains(item.TemplateId))
                        ids.Add(item.TemplateId);
            }
            return ids;
        }

        /// <summary>What the stash scan found: the items that can be donated right now.</summary>
        public void SetCollectionAvailable(HashSet<string> available)
        {
            if (_collection != null) _collection.Available = available ?? new HashSet<string>();
        }

        /// <summary>The donation finished: the dialog closes, with the sound of how it went.</summary>
        public void OnDonateComplete(bool ok)
        {
            _donateBusy = false;
            _donateConfirmTpl = null;
            if (ok) SoundUtil.Play(new[] { "QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready" });
            else SoundUtil.Play(new[] { "ErrorMessage", "ButtonClick" });
        }

        private void DrawCollectionContent(float x, float y, float cw, float h)
        {
        }

        private void DrawStatsContent(float x, float y, float cw, float h)
        {
        }
    }
}
