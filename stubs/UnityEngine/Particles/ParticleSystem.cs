// Stand-in for the engine's particle systems: they hold their modules' settings and play state; no
// particles are simulated, so there are none to read.
using System.Collections.Generic;

namespace UnityEngine {
  public enum ParticleSystemStopBehavior {
    StopEmittingAndClear,
    StopEmitting
  }

  public enum ParticleSystemCustomData {
    Custom1,
    Custom2
  }

  public enum ParticleSystemSimulationSpace {
    Local,
    World,
    Custom
  }

  public sealed class ParticleSystem : Component {
    [SerializeField]
    private float m_SimulationSpeed = 1;
    [SerializeField]
    private int m_MaxParticles = 1000;
    [SerializeField]
    private ParticleSystemSimulationSpace m_SimulationSpace;
    [SerializeField]
    private Transform m_CustomSimulationSpace;
    [SerializeField]
    private bool m_EmissionEnabled = true;
    [SerializeField]
    private float m_RateOverTimeMultiplier = 1f;
    [SerializeField]
    private Burst[] m_Bursts = new Burst[0];
    [SerializeField]
    private Vector3 m_ShapeScale = Vector3.one;

    private bool _playing;

    public struct Particle {
      public Vector3 position { get; set; }
    }

    public struct Burst {
      public Burst(float time, int count) {
        this.time = time;
        this.count = count;
      }

      public float time { get; set; }
      public int count { get; set; }
    }

    /// <summary>A view on the system's emitter shape.</summary>
    public struct ShapeModule {
      private readonly ParticleSystem _system;

      internal ShapeModule(ParticleSystem system) {
        _system = system;
      }

      public Vector3 scale { get => _system.m_ShapeScale; set => _system.m_ShapeScale = value; }
    }

    /// <summary>A view on the system's main settings.</summary>
    public struct MainModule {
      private readonly ParticleSystem _system;

      internal MainModule(ParticleSystem system) {
        _system = system;
      }

      public float simulationSpeed { get => _system.m_SimulationSpeed; set => _system.m_SimulationSpeed = value; }
      public int maxParticles { get => _system.m_MaxParticles; set => _system.m_MaxParticles = value; }
      public ParticleSystemSimulationSpace simulationSpace { get => _system.m_SimulationSpace; set => _system.m_SimulationSpace = value; }
      public Transform customSimulationSpace { get => _system.m_CustomSimulationSpace; set => _system.m_CustomSimulationSpace = value; }
    }

    /// <summary>A view on the system's emission settings.</summary>
    public struct EmissionModule {
      private readonly ParticleSystem _system;

      internal EmissionModule(ParticleSystem system) {
        _system = system;
      }

      public bool enabled { get => _system.m_EmissionEnabled; set => _system.m_EmissionEnabled = value; }

      public float rateOverTimeMultiplier { get => _system.m_RateOverTimeMultiplier; set => _system.m_RateOverTimeMultiplier = value; }

      public void SetBurst(int index, Burst burst) {
        if (index >= _system.m_Bursts.Length) {
          System.Array.Resize(ref _system.m_Bursts, index + 1);
        }
        _system.m_Bursts[index] = burst;
      }
    }

    public MainModule main => new MainModule(this);

    public EmissionModule emission => new EmissionModule(this);

    public ShapeModule shape => new ShapeModule(this);

    public bool enableEmission { get => m_EmissionEnabled; set => m_EmissionEnabled = value; }

    public bool isEmitting => _playing && m_EmissionEnabled;

    public int particleCount => 0;

    /// <summary>
    /// withChildren is ignored here, so child systems are not started along with this one as they
    /// are in Unity.
    /// </summary>
    public void Play(bool withChildren = true) {
      _playing = true;
    }

    public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) {
      _playing = false;
    }

    /// <summary>
    /// Turns false as soon as Stop is called and ignores withChildren, while Unity's IsAlive stays
    /// true after Stop until the remaining particles have died.
    /// </summary>
    public bool IsAlive(bool withChildren) => _playing;

    public int GetParticles(Particle[] particles) => 0;

    public int GetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex) {
      customData.Clear();
      return 0;
    }

    /// <summary>
    /// Discards the data, while Unity writes it to the live particles.
    /// </summary>
    public void SetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex) { }
  }
}
