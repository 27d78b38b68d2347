// The table the activity items rest on: its position is their rest position on the table.
using UnityEngine;

public class ActivityItemTable : MonoBehaviour
{
}
