// The activities' shared item controller: holds its items, gives each its floor, orders them by depth and touch priority, hears their grabs, releases and exits.
using System.Collections.Generic;
using UnityEngine;

// ========================================================================== //

public class ActivityItemController : MonoBehaviour
{
    private List<ActivityItem> m_Items;
    private Transform m_Transform;

// -------------------------------------------------------------------------- //

    // AllItems: every item that has woken under this controller and is not destroyed.
    public List<ActivityItem> AllItems
    {
        get
        {
            m_Items = m_Items ?? new List<ActivityItem>();
            m_Items.RemoveAll(item => item == null);
            return m_Items;
        }
    }

    // AllItemsSortedByDepth: the active items, back to front.
    protected List<ActivityItem> AllItemsSortedByDepth
    {
        get
        {
            List<ActivityItem> items = AllItems.FindAll(item => item.gameObject.activeInHierarchy);
            items.Sort((a, b) => b.Position.z.CompareTo(a.Position.z));
            return items;
        }
    }

    protected float DepthSpacing
    {
        get { return 0.01f; }
    }

    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }

// -------------------------------------------------------------------------- //

    // Floor: the point of the table under the item.
    public virtual Vector3 Floor(ActivityItem item)
    {
        Vector3 floor = item.Position;
        floor.y = item.RestHeightOnTable;
        return floor;
    }

    public virtual void OnItemExitScreen(ActivityItem item)
    {
    }

    public virtual void OnItemGrabbed(ActivityItem item)
    {
        MoveItemToFront(item);
        UpdateItemTouchPriorities();
    }

    public virtual void OnItemReleased(ActivityItem item)
    {
        UpdateItemTouchPriorities();
    }

    public void RestoreItemToRestDepth(ActivityItem item)
    {
        item.Position += (item.RestDepth - item.Position.z) * Vector3.forward;
    }

    // FindFrontDepth: just in front of the frontmost active item.
    public float FindFrontDepth()
    {
        return FindFrontDepth(null);
    }

    public void MoveItemToFront(ActivityItem item)
    {
        CompactItemDepths();
        item.Position += (FindFrontDepth(item) - item.Position.z) * Vector3.forward;
    }

    // UpdateItemTouchPriorities: the front item is touched first.
    public void UpdateItemTouchPriorities()
    {
        List<ActivityItem> items = AllItemsSortedByDepth;
        for (int i = 0; i < items.Count; i++)
        {
            items[i].TouchArea.Priority = i;
        }
    }

    protected virtual void CompactItemDepths()
    {
    }

// -------------------------------------------------------------------------- //

    // FindFrontDepth: in front of the other active items; with none, where it is (or the controller's depth).
    private float FindFrontDepth(ActivityItem except)
    {
        float depth = Mathf.Infinity;
        foreach (ActivityItem item in AllItemsSortedByDepth)
        {
            if (item != except)
            {
                depth = Mathf.Min(depth, item.Position.z);
            }
        }
        if (depth == Mathf.Infinity)
        {
            return except ? except.Position.z : Transform.position.z;
        }
        return depth - DepthSpacing;
    }
}
