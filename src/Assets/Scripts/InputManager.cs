/*
 * Turns mouse or touch input into messages sent to the object a ray from _camera hits: OnPress,
 * OnClick, OnDoubleClick, OnDragStart, OnDrag and OnDragEnd. Update feeds editor mouse input and
 * device touches into the same begin, hold and end handlers. Begin records the start position and
 * object, and hold switches to dragging after enough movement. End picks either a click or a drag
 * end, then clears the start state.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
	private static InputManager  _instance = null;
	public Camera			_camera = null;
	private float 			_lastClickTime;
	public GameObject		_goTouchLast { get; private set;} 
	public Vector2			_posScreenTouchLast { get; private set; }
	private GameObject 		_goTouchStart;
	private Vector2			_posScreenTouchStart;
	public bool				_lock;
	private bool 			_isDrag;

	public static InputManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("InputManagerContainer");
				_instance = go.AddComponent<InputManager>();
			}
			
			return _instance;
		}
	}
	
	public void Update()
	{
		// Without a camera no ray can be cast, so even the Escape key is ignored.
		if(_camera == null)
			return;

		// Windows의 Back키를 입력한 경우
		if (Input.GetKeyDown (KeyCode.Escape)) {
			BackButtonController.OnClick_btn_back();
		}

		// When locked, Escape still works but no touch state changes.
		if(_lock) return;

		if(Application.isEditor)
		{
			if (Input.GetMouseButtonDown(0)) 
			{
				Vector2 pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				ProcessTouchBegan(pos);
			}

			if (Input.GetMouseButtonUp(0)) 
			{
				Vector2 pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				ProcessTouchEnded(pos);
			}

			if(Input.GetMouseButton(0))
			{
				Vector2 pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				ProcessTouch(pos);
			}
		}
		else
		{
			for(int i = 0; i < Input.touchCount; ++i)
			{
				if (Input.GetTouch(i).phase == TouchPhase.Began) 
				{
					ProcessTouchBegan(Input.GetTouch(i).position);
				}
				if (Input.GetTouch(i).phase == TouchPhase.Ended || Input.GetTouch(i).phase == TouchPhase.Canceled) 
				{
					ProcessTouchEnded(Input.GetTouch(i).position);
				}
				if(Input.GetTouch(i).phase == TouchPhase.Stationary || Input.GetTouch(i).phase == TouchPhase.Moved)
				{
					ProcessTouch(Input.GetTouch(i).position);
				}
			}
		}
	}

	//처음 눌렀을 때
	private void ProcessTouchBegan(Vector2 pos)
	{
	   	_posScreenTouchStart = pos;
		//터치한 오브젝트 
		Ray ray = _camera.ScreenPointToRay(pos);
		RaycastHit hitInfo;
		if(Physics.Raycast(ray, out hitInfo))
		{ 
			_goTouchStart = hitInfo.transform.gameObject;
			_goTouchStart.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		}
		
	}

	//손을 뗐을 때
	private void ProcessTouchEnded(Vector2 pos)
	{
		_posScreenTouchStart = Vector2.zero;
		Ray ray = _camera.ScreenPointToRay(pos);
		RaycastHit hitInfo;
		if(Physics.Raycast(ray, out hitInfo))
		{
			GameObject goTouchEnded = hitInfo.transform.gameObject;
			goTouchEnded.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			// A click needs the release to hit the same object that was pressed, with no drag
			// started; otherwise that object only gets OnPress false.
			if(_goTouchStart != null && ReferenceEquals(_goTouchStart, goTouchEnded) && _isDrag == false)
			{
				goTouchEnded.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
				// A double click means the same object is clicked again within 0.35 seconds, e.g.
				// clicks at 2.00 and 2.30 count, but 2.00 and 2.40 do not.
				if(_lastClickTime + 0.35f > RealTime.time && _goTouchLast != null && ReferenceEquals(_goTouchLast, goTouchEnded))
				{
					goTouchEnded.SendMessage("OnDoubleClick", SendMessageOptions.DontRequireReceiver);
				}
				_lastClickTime = RealTime.time;
			}
			_goTouchLast = goTouchEnded;
		}
		if(_isDrag && _goTouchStart != null)
		{
			_goTouchStart.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
		}
		_goTouchStart = null;
		_isDrag = false;
	}

	//움직인 위치
	private void ProcessTouch(Vector2 pos)
	{
		// Dragging starts once the pointer is more than 5 screen pixels from the press point;
		// OnDrag then gets the offset from that point, not a per-frame delta.
		if(_isDrag == false && Vector2.Distance(_posScreenTouchStart, pos) > 5)
		{
			_isDrag = true;
			if(_goTouchStart != null)
				_goTouchStart.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
		}
		if(_isDrag && _posScreenTouchLast != pos && _goTouchStart != null)
		{
			_goTouchStart.SendMessage("OnDrag", pos - _posScreenTouchStart, SendMessageOptions.DontRequireReceiver);
		}

		_posScreenTouchLast = pos;
	}
}
