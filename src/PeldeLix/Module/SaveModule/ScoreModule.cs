/*
 * Holds the current and best scores. Each property setter writes through Save at once, while Init
 * and Reset assign the fields directly, so loading or clearing never triggers a save. BestScore is
 * not compared with Score; callers update it themselves.
 */
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;

namespace PeldeLix.Module.SaveModule
{
    public class ScoreModule:SaveModule
    {
        private int _score;
        private int _bestScore;

        public ScoreModule() : base(-1 , TIME_UNIT.Seconds, false)
        {
        }

        public int Score
        {
            get {
                return _score;
            }
            set {
                _score = value;
                Save();
            }
        }

        public int BestScore
        {
            get
            {
                return _bestScore;
            }
            set
            {
                _bestScore = value;
                Save();
            }
        }

        public override void Init(JSONObject json)
        {
            _score = json["score"].AsInt;
            _bestScore = json["bestScore"].AsInt;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject {
                { "score", _score},
                { "bestScore", _bestScore}
            };
        }

        public override void Reset()
        {
            base.Reset();
            _score = 0;
            _bestScore = 0;
        }
    }
}
