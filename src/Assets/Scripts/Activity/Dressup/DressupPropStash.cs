/*
 * Keeps the unrevealed dressup props in child containers and reveals them two at a time.
 * RevealNextProps acts only while containers remain and no active prop is left under the stash. It
 * then takes the next container in Eyes, Face, Head, Neck order and reveals a random child at the
 * left spot and another at the right spot, both at the controller's front depth.
 */
using UnityEngine;

public class DressupPropStash : MonoBehaviour 
{
    private DressupItemController   m_ItemController;

    private Transform               m_LeftSpot;
    private Transform               m_RightSpot;
    private Transform[]             m_PropContainers;

    private ActivityItemTable       m_Table;

    private Transform               m_Transform;

    public DressupProp[] ActiveProps
    {
        get { return GetComponentsInChildren<DressupProp>(); }
    }

    public DressupItemController ItemController
    {
        get 
        {
            m_ItemController = m_ItemController ?? FindObjectOfType<DressupItemController>();
            return m_ItemController;
        }
    }

    public Transform LeftSpot
    {
        get
        {
            m_LeftSpot      = m_LeftSpot ?? Transform.Find("Spots/Left");
            return m_LeftSpot;
        }
    }

    public Transform RightSpot
    {
        get
        {
            m_RightSpot      = m_RightSpot ?? Transform.Find("Spots/Right");
            return m_RightSpot;
        }
    }

    /// <summary>
    /// Built once on first read, which also resets PropContainerIndex to 0; there is no Hair
    /// container.
    /// </summary>
    public Transform[] PropContainers
    {
        get
        {
            if (m_PropContainers == null)
            {
                m_PropContainers    = new Transform[]
                                {
                                    Transform.Find("Eyes"),
                                    Transform.Find("Face"),
                                    Transform.Find("Head"),
                                    Transform.Find("Neck"),
                                };

                PropContainerIndex  = 0;
            }

            return m_PropContainers;
        }
    }

    public int PropContainerIndex
    {
        get;
        private set;
    }

    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }



    public bool RevealNextProps()
    {
        if (ShouldRevealNextProps)
        {
            // The guard above already keeps the index below Length. The container is read and the
            // index advanced in one step, so four successful calls use up the containers.
            PropContainerIndex    = Mathf.Clamp(PropContainerIndex, 0, PropContainers.Length);

            var container      = PropContainers[PropContainerIndex++];

            RevealProp(RandomPropFromContainer(container), LeftSpot);
            RevealProp(RandomPropFromContainer(container), RightSpot);

            return true;
        }

        return false;
    }

    private void RevealProp(DressupProp prop, Transform spot)
    {
        // x and y come from the spot and z from the front depth: a spot at (100, 50, 7) with a
        // front depth of -3 gives (100, 50, -3).
        prop.Reveal((Vector3)(Vector2)spot.position + ItemController.FindFrontDepth() * Vector3.forward);
    }

    private DressupProp RandomPropFromContainer(Transform propContainer)
    {
        if (propContainer.childCount < 1)
        {
            throw new System.InvalidOperationException(string.Format("Not enough DressupProp instances in {0}", propContainer));
        }

        // Random.Range with ints excludes the upper bound, so any child index from 0 to childCount
        // - 1 can be picked.
        return propContainer.GetChild(Random.Range(0, propContainer.childCount)).GetComponent<DressupProp>();
    }

    private bool ShouldRevealNextProps
    {
        get
        {
            return PropContainerIndex < PropContainers.Length && ActiveProps.Length < 1;
        }
    }
}
