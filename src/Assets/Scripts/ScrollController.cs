using UnityEngine;

//scrolls the object it sits on with the mouse wheel
public class ScrollController : MonoBehaviour
{
	public float height;
	public float scroll_speed = 20;

	float offset;
	Vector3 start_position;

	void Start()
	{
		start_position = transform.localPosition;
	}

	void Update()
	{
		offset = Mathf.Clamp(offset - Input.mouseScrollDelta.y * scroll_speed, 0, height);
		transform.localPosition = start_position + Vector3.up * offset;
	}
}
