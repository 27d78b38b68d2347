using UnityEngine;
using SagoEngine;

[ExecuteInEditMode]
public class SetCalterelMeshForParticleEmitter : MonoBehaviour
{
		public MeshAsset calterelMeshAsset;

		ParticleSystem.Particle[] parts = new ParticleSystem.Particle[250];


		void Start()
		{
				( GetComponent<Renderer>() as ParticleSystemRenderer ).mesh = calterelMeshAsset.Mesh;
		}

		void Update()
		{
				( GetComponent<Renderer>() as ParticleSystemRenderer ).mesh = calterelMeshAsset.Mesh;
				int count = GetComponent<ParticleSystem>().GetParticles( parts );
				for( int i = 0; i < count; i++ )
					parts[i].axisOfRotation = Vector3.forward;
				GetComponent<ParticleSystem>().SetParticles( parts, count );
		}
}
