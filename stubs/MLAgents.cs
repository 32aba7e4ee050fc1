// Stand-in for Unity ML-Agents (Unity.MLAgents), not its code: only the members that the scripts and
// examples/Scene call. Academy.EnvironmentStep plays the trainer's part with a random policy: it starts
// the agents, and for each agent that asked for a decision it updates the agent's sensors, collects its
// observations, has it write its action mask and hands it one of the enabled actions.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        // The size of the one discrete action branch, which Behavior Parameters sets in the editor.
        public int BranchSize;
        private List<ISensor> sensors;
        private bool decisionRequested;

        public virtual void OnEpisodeBegin() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void OnActionReceived(ActionBuffers actions) { }
        public virtual void WriteDiscreteActionMask(IDiscreteActionMask actionMask) { }
        public virtual void Heuristic(in ActionBuffers actionsOut) { }

        public void RequestDecision()
        {
            decisionRequested = true;
        }

        public void EndEpisode()
        {
            OnEpisodeBegin();
        }

        internal void Step(System.Random random)
        {
            if (sensors == null)
            {
                sensors = GetComponent<GridSensorComponent>().CreateSensors().ToList();
                OnEpisodeBegin();
            }
            if (!decisionRequested) { return; }
            decisionRequested = false;
            sensors.ForEach(s => s.Update());
            CollectObservations(new VectorSensor());
            ActionMask mask = new ActionMask(BranchSize);
            WriteDiscreteActionMask(mask);
            int[] enabled = Enumerable.Range(0, BranchSize).Where(i => mask.Enabled[i]).ToArray();
            // Heuristic is never called here, while ML-Agents with no trainer and no model takes
            // the action from it.
            OnActionReceived(new ActionBuffers(new[] { enabled[random.Next(enabled.Length)] }));
        }
    }

    public class Academy
    {
        public static Academy Instance { get; } = new Academy();
        private readonly System.Random random = new System.Random();

        public void EnvironmentStep()
        {
            foreach (Agent agent in UnityEngine.Object.FindObjectsOfType<Agent>())
            {
                agent.Step(random);
            }
        }
    }
}

namespace Unity.MLAgents.Actuators
{
    public interface IDiscreteActionMask
    {
        void SetActionEnabled(int branch, int actionIndex, bool isEnabled);
    }

    // One branch, all enabled until the agent says otherwise.
    internal class ActionMask : IDiscreteActionMask
    {
        internal readonly bool[] Enabled;

        internal ActionMask(int branchSize)
        {
            Enabled = Enumerable.Repeat(true, branchSize).ToArray();
        }

        /// <summary>
        /// The branch argument is ignored because there is only one branch; ML-Agents keeps a mask
        /// for each branch.
        /// </summary>
        public void SetActionEnabled(int branch, int actionIndex, bool isEnabled)
        {
            Enabled[actionIndex] = isEnabled;
        }
    }

    public struct ActionSegment<T> where T : struct
    {
        private readonly T[] array;

        public ActionSegment(T[] array)
        {
            this.array = array;
        }

        public T this[int index] => array[index];
    }

    public struct ActionBuffers
    {
        public ActionBuffers(int[] discreteActions)
        {
            DiscreteActions = new ActionSegment<int>(discreteActions);
        }

        public ActionSegment<int> DiscreteActions { get; }
    }
}

namespace Unity.MLAgents.Sensors
{
    public interface ISensor
    {
        void Update();
    }

    public class VectorSensor
    {
        private readonly List<float> observations = new List<float>();

        public void AddObservation(float observation)
        {
            observations.Add(observation);
        }

        public void AddObservation(bool observation)
        {
            AddObservation(observation ? 1f : 0f);
        }
    }

    // Wraps a sensor; it keeps no history of past observations, which nothing here reads.
    public class StackingSensor : ISensor
    {
        private readonly ISensor m_WrappedSensor;

        public StackingSensor(ISensor wrapped)
        {
            m_WrappedSensor = wrapped;
        }

        public void Update()
        {
            m_WrappedSensor.Update();
        }
    }

    // 8 x 8 cells over the board, one a square, Row 7 first; in each a one-hot of the detectable tags
    // of the active object with a collider that stands there.
    public class GridSensorBase : ISensor
    {
        private readonly string[] m_DetectableTags;
        private readonly float[] m_PerceptionBuffer;

        public GridSensorBase(string[] detectableTags)
        {
            m_DetectableTags = detectableTags;
            m_PerceptionBuffer = new float[64 * detectableTags.Length];
        }

        public void Update()
        {
            Array.Clear(m_PerceptionBuffer);
            foreach (Collider collider in UnityEngine.Object.FindObjectsOfType<Collider>())
            {
                int tag = Array.IndexOf(m_DetectableTags, collider.gameObject.tag);
                Vector3 p = collider.transform.position;
                if (tag >= 0) { m_PerceptionBuffer[((7 - (int)p.z) * 8 + (int)p.x) * m_DetectableTags.Length + tag] = 1; }
            }
        }
    }

    public class GridSensorComponent : MonoBehaviour
    {
        public string[] DetectableTags;

        public ISensor[] CreateSensors()
        {
            return new ISensor[] { new StackingSensor(new GridSensorBase(DetectableTags)) };
        }
    }
}
