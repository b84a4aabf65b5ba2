/*
 * Turns a draft into blue's chance to win with a logistic model kept per team size. Each
 * ModelWeights adds a bias, a weight per champion, a stat-total weight and weights per strategy
 * key into a logit; Predict turns that logit into a chance and Fit nudges the weights after a
 * finished game. SetRawData fills a static table shared by all instances. Each new PredictionModel
 * deep-copies that table under the same lock, so its Fit calls change only its own copy. An
 * instance made before SetRawData starts with empty weights for every size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Banpick.ML
{
    /// <summary>
    /// The weights of one team size: a logistic model over the champions each side picked, the
    /// difference of the athletes' stat totals with them, and the sides' strategies.
    /// </summary>
    [Serializable]
    public class ModelWeights
    {
        public float Bias;
        public float StatWeight;
        public float LearningRate = 0.05f;
        public Dictionary<string, float> Champions = new Dictionary<string, float>();
        public Dictionary<string, float> Strategies = new Dictionary<string, float>();

        public ModelWeights Clone()
        {
            // A JSON round trip gives a deep copy, so the clone's dictionaries share nothing with
            // the source.
            return JsonConvert.DeserializeObject<ModelWeights>(JsonConvert.SerializeObject(this));
        }
    }

    /// <summary>
    /// Predicts blue's chance to win a draft (0..1, so Mid is 1: red's chance is 1 minus blue's)
    /// from the models for 2, 3 and 4 athletes a side that the title screen loads.
    /// </summary>
    public class PredictionModel : IModel
    {
        static readonly Dictionary<int, ModelWeights> Loaded = new Dictionary<int, ModelWeights>();

        readonly Dictionary<int, ModelWeights> Models;

        public float Mid => 1;

        public PredictionModel()
        {
            lock (Loaded)
                Models = Loaded.ToDictionary(p => p.Key, p => p.Value.Clone());
        }

        /// <summary>Loads the model files (JSON text) for 2, 3 and 4 athletes a side.</summary>
        public static void SetRawData(byte[] model2, byte[] model3, byte[] model4)
        {
            lock (Loaded)
            {
                Loaded[2] = JsonConvert.DeserializeObject<ModelWeights>(Encoding.UTF8.GetString(model2));
                Loaded[3] = JsonConvert.DeserializeObject<ModelWeights>(Encoding.UTF8.GetString(model3));
                Loaded[4] = JsonConvert.DeserializeObject<ModelWeights>(Encoding.UTF8.GetString(model4));
            }
        }

        ModelWeights Get(int size)
        {
            // A size with no loaded model gets empty weights: bias 0 and no keys. Its logit is
            // then 0 and Predict gives 0.5 until Fit moves it.
            if (!Models.TryGetValue(size, out var model))
            {
                model = new ModelWeights();
                Models.Add(size, model);
            }
            return model;
        }

        static float Weight(Dictionary<string, float> weights, string key)
        {
            // Missing keys and null names count as 0, so unknown champions and strategies add
            // nothing to the logit.
            return key != null && weights.TryGetValue(key, out var w) ? w : 0;
        }

        static IEnumerable<string> StrategyKeys(Strategy strategy)
        {
            yield return "Distance." + strategy.Distance;
            yield return "Combo." + strategy.Combo;
            yield return "Timing." + strategy.Timing;
        }

        float Logit(ModelWeights model, List<PickInfo> blue, List<PickInfo> red, Strategy blueStrategy, Strategy redStrategy)
        {
            float x = model.Bias;
            // Blue's terms count plus and red's count minus. The same champion on both sides, or
            // equal strategies, therefore cancel out.
            x += blue.Sum(p => Weight(model.Champions, p.Champ?.Name)) - red.Sum(p => Weight(model.Champions, p.Champ?.Name));
            x += model.StatWeight * (blue.Sum(p => p.Cache.GetStatSum(p.ChampIndex)) - red.Sum(p => p.Cache.GetStatSum(p.ChampIndex)));
            x += StrategyKeys(blueStrategy).Sum(k => Weight(model.Strategies, k)) - StrategyKeys(redStrategy).Sum(k => Weight(model.Strategies, k));
            return x;
        }

        public float Predict(List<PickInfo> blue, List<PickInfo> red, Strategy blueStrategy, Strategy redStrategy)
        {
            return 1f / (1f + (float)Math.Exp(-Logit(Get(blue.Count), blue, red, blueStrategy, redStrategy)));
        }

        /// <summary>One gradient step toward the finished game's winner.</summary>
        public void Fit(List<PickInfo> blue, List<PickInfo> red, int blueScore, int redScore, Strategy blueStrategy, Strategy redStrategy)
        {
            var model = Get(blue.Count);
            // The target is 1 for a blue win and 0 otherwise, so a draw counts as a red win.
            // Example: with empty weights Predict is 0.5, so a blue win gives error 0.5 and step
            // 0.05 × 0.5 = 0.025.
            float error = (blueScore > redScore ? 1 : 0) - Predict(blue, red, blueStrategy, redStrategy);
            float step = model.LearningRate * error;
            model.Bias += step;
            // Red's champions move opposite to blue's. A champion or strategy key that both sides
            // share gets +step and then −step, and ends where it started.
            foreach (var p in blue)
                model.Champions[p.Champ.Name] = Weight(model.Champions, p.Champ.Name) + step;
            foreach (var p in red)
                model.Champions[p.Champ.Name] = Weight(model.Champions, p.Champ.Name) - step;
            // The step is scaled by the stat-total difference over 100. Example: a 50-point blue
            // lead with step 0.025 adds 0.0125 to StatWeight.
            model.StatWeight += step * (blue.Sum(p => p.Cache.GetStatSum(p.ChampIndex)) - red.Sum(p => p.Cache.GetStatSum(p.ChampIndex))) / 100f;
            foreach (var k in StrategyKeys(blueStrategy))
                model.Strategies[k] = Weight(model.Strategies, k) + step;
            foreach (var k in StrategyKeys(redStrategy))
                model.Strategies[k] = Weight(model.Strategies, k) - step;
        }
    }
}
