/*
 * Makes the particle renderer draw sagoMeshAsset's mesh, reassigning it every frame even in edit
 * mode, and sets the rotation axis of up to 250 live particles to Vector3.forward.
 */
using UnityEngine;
using SagoEngine;

[ExecuteInEditMode]
public class SetSagoMeshForParticleEmitter : MonoBehaviour
{
		public MeshAsset sagoMeshAsset;

		ParticleSystem.Particle[] parts = new ParticleSystem.Particle[250];


		void Start()
		{
				( GetComponent<Renderer>() as ParticleSystemRenderer ).mesh = sagoMeshAsset.Mesh;
		}

		void Update()
		{
				( GetComponent<Renderer>() as ParticleSystemRenderer ).mesh = sagoMeshAsset.Mesh;
				int count = GetComponent<ParticleSystem>().GetParticles( parts );
				for( int i = 0; i < count; i++ )
					parts[i].axisOfRotation = Vector3.forward;
				GetComponent<ParticleSystem>().SetParticles( parts, count );
		}
}
