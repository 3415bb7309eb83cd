using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.Managers;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.Misc
{
    /// <summary>
    /// Pool of popup texts; each slot pairs a TextMeshPro with a remaining life in seconds, and a
    /// slot is free when its life is 0 or less.
    /// </summary>
    public class DamagePopupManager : MonoBehaviour, ITick
    {
        [SerializeField] private TextMeshPro textMeshPrefab;
        private Vector3 _aboveUnit = new Vector3(0, 0.4f, 0);
        private System.Collections.Generic.List<TextMeshPro> _textMeshes;
        private System.Collections.Generic.List<float> _textMeshesAlive;
        private bool _show;

        public void Init()
        {
            _textMeshes = new System.Collections.Generic.List<TextMeshPro>();
            _textMeshesAlive = new System.Collections.Generic.List<float>();
            // Prewarms 100 hidden popups so normal play never instantiates mid-run; both lists
            // must stay the same length and index-aligned.
            for (var i = 0; i < 100; i++)
            {
                var textMesh = Instantiate(textMeshPrefab, transform);
                textMesh.gameObject.SetActive(false);
                _textMeshes.Add(textMesh);
                _textMeshesAlive.Add(0);
            }
        }

        public void OnDisplayUnitMessage(string msg, Color color, UnitComponentManager unit)
        {
            // While popups are switched off nothing is taken from the pool, so it never grows.
            if (!_show) return;
            var n = GetTextMesh();
            _textMeshes[n].color = color;
            _textMeshes[n].SetText(msg, true);
            _textMeshes[n].transform.position = unit.AboveUnitPosition + _aboveUnit;
            _textMeshes[n].gameObject.SetActive(true);
            // Each popup lives 0.3 seconds of scaled game time before Tick hides it.
            _textMeshesAlive[n] = 0.3f;
        }

        public void OnLifeModified(double value, Color color, UnitComponentManager unit)
        {
            if (!_show) return;
            var n = GetTextMesh();
            _textMeshes[n].color = color;
            _textMeshes[n].SetText(value.ToString("f0"), true);
            // Jitter of -0.3..0.3 horizontally and -0.1..0.3 vertically keeps rapid hits on one
            // unit from stacking exactly.
            _textMeshes[n].transform.position = unit.AboveUnitPosition + _aboveUnit + new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(-0.1f, 0.3f), 0);
            _textMeshes[n].gameObject.SetActive(true);
            _textMeshesAlive[n] = 0.3f;
        }

        /// <summary>
        /// Returns the first free slot; when all are live the pool grows by one and is never
        /// shrunk.
        /// </summary>
        private int GetTextMesh()
        {
            for (var i = 0; i < _textMeshesAlive.Count; i++)
            {
                if (_textMeshesAlive[i] <= 0) return i;
            }

            var textMesh = Instantiate(textMeshPrefab, transform);
            textMesh.gameObject.SetActive(false);
            _textMeshes.Add(textMesh);
            _textMeshesAlive.Add(0);

            return _textMeshes.Count - 1;
        }

        public void Tick()
        {
            for (var i = 0; i < _textMeshesAlive.Count; i++)
            {
                if (_textMeshesAlive[i] <= 0) continue;
                _textMeshesAlive[i] -= Time.deltaTime;
                // Clamps to 0 on expiry so an overshoot such as -0.01 still counts as free.
                if (!(_textMeshesAlive[i] <= 0)) continue;
                _textMeshesAlive[i] = 0;
                _textMeshes[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides every popup at once so none carries over into the next run.
        /// </summary>
        public void EndRun()
        {
            for (var i = 0; i < _textMeshesAlive.Count; i++)
            {
                _textMeshesAlive[i] = 0;
                _textMeshes[i].gameObject.SetActive(false);
            }
        }

        public void SetDamagePopups(bool show)
        {
            _show = show;
        }
    }
}
