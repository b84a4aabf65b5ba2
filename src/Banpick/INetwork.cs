using System;
using System.Collections.Generic;

namespace Banpick
{
    /// <summary>
    /// A draft scorer the ban/pick search can use. Mid is the neutral value: a prediction for
    /// blue, mirrored around Mid, is the prediction for red.
    /// </summary>
    public interface INewNetwork
    {
        float Mid { get; }
    }

    /// <summary>A scorer that predicts a draft's result and learns from finished games.</summary>
    public interface IModel : INewNetwork
    {
        float Predict(List<PickInfo> blue, List<PickInfo> red, Strategy blueStrategy, Strategy redStrategy);

        void Fit(List<PickInfo> blue, List<PickInfo> red, int blueScore, int redScore, Strategy blueStrategy, Strategy redStrategy);
    }

    /// <summary>The weights of a draft scorer that scores picks by champion name.</summary>
    [Serializable]
    public abstract class INetwork
    {
        public abstract void CheckSoftReset();

        public abstract float GetWeightDiff(List<PickInfo> my, List<PickInfo> enemy);

        public abstract float GetWeightSum(List<PickInfo> picked);

        public abstract float GetWeightSum(List<PickInfo> picked, List<PickInfo> enemyPicked);

        public abstract void Adjust(List<PickInfo> bluePick, List<PickInfo> redPick, int blueScore, int redScore);

        public abstract void SoftReset();

        public abstract float GetTierValue(string champ);
    }

    /// <summary>
    /// Scores one side by its linear weights against the other; the search maximises it for
    /// both sides.
    /// </summary>
    [Serializable]
    public class Network : INewNetwork
    {
        readonly INetwork Weights = new LinearNetwork();

        public float Mid => 0;

        public float GetWeightSum(List<PickInfo> my, List<PickInfo> enemy)
        {
            return Weights.GetWeightDiff(my, enemy);
        }
    }

    /// <summary>
    /// The career's own learning scorer: one linear network per team size, predicting blue's
    /// score lead and adjusted after every game the player's opponent plays.
    /// </summary>
    [Serializable]
    public class MultiNetwork : IModel
    {
        readonly Dictionary<int, LinearNetwork> Networks = new Dictionary<int, LinearNetwork>();

        public float Mid => 0;

        LinearNetwork Get(int size)
        {
            if (!Networks.ContainsKey(size))
                Networks.Add(size, new LinearNetwork());
            return Networks[size];
        }

        public float OrderPredict(List<PickInfo> blue, List<PickInfo> red, Strategy blueStrategy, Strategy redStrategy)
        {
            return Predict(blue, red, blueStrategy, redStrategy);
        }

        public float Predict(List<PickInfo> blue, List<PickInfo> red, Strategy blueStrategy, Strategy redStrategy)
        {
            return Get(blue.Count).GetWeightDiff(blue, red);
        }

        public void Fit(List<PickInfo> blue, List<PickInfo> red, int blueScore, int redScore, Strategy blueStrategy, Strategy redStrategy)
        {
            Get(blue.Count).Adjust(blue, red, blueScore, redScore);
        }
    }
}
