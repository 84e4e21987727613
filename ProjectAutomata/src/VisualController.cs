using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
	/// <summary>
	/// Basic controller providing methods for changes of colour at hover and selection.
	/// </summary>
	public class VisualController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		public Color NormalColor;
		public Color HoverColor;
		public Color ClickColor;
		public Graphic TargetGraphic;
		public bool Selectable;

		private enum ColorLayer
		{
			Base = 0,
			Middle,
			Top
		}

		public float TweenSpeed = 0.1f;

		/// <summary>
		/// Shared by every instance, so one selection notifies all controllers and the others drop
		/// their selected state.
		/// </summary>
		private static Action<GameObject> _selectedNewVisualController;

		private readonly List< Color > _layers = new List<Color>();
		private readonly List< bool > _layerControllers = new List< bool >();


		/// <summary>
		/// Sending null when there is no visualcontroller selected
		/// </summary>
		public static void ResetSelectedVisualController()
		{
			if ( _selectedNewVisualController == null )
				return;
			_selectedNewVisualController( null );
		}

		/// <summary>
		/// Unselect the current selected gameObject. Use this if you want to deselect the currently selected tool.
		/// </summary>
		public static void Deselect()
		{
			if ( _selectedNewVisualController != null )
				_selectedNewVisualController( null );
		}

		/// <summary>
		/// Method to be called on Awake in child controllers (in order to remove a missing method warning during runtime)
		/// </summary>
		protected void Awake()
		{
			_selectedNewVisualController += OnSelectedNewVisualController;
		}

		private void OnDestroy()
		{
			_selectedNewVisualController -= OnSelectedNewVisualController;
		}

		private void Start()
		{
			UpdateColors();
			// Base is on by default; hover and click start off, and index order must match
			// ColorLayer.
			_layerControllers.Add( true );
			_layerControllers.Add( false );
			_layerControllers.Add( false );
			_initialized = true;
		}

		private void OnEnable()
		{
			if ( TargetGraphic == null )
			{
				// Without a graphic nothing can be coloured, so the component removes itself.
				UnityEngine.Object.Destroy( this );
				return;
			}

			ResetColor();
		}

		private void OnDisable()
		{
			if ( TargetGraphic == null )
				return;

			OnSelectedNewVisualController( null );
			TargetGraphic.color = NormalColor;
		}

		/// <summary>
		/// Method for switching the state of one of the three layer levels used to show selection or else
		/// </summary>
		private void SetLayer( ColorLayer layer, bool value )
		{
			if ( !_initialized )
			{
				// Pointer events may arrive before Start, so the layers are built on demand.
				Start();
			}

			_layerControllers[ ( int ) layer ] = value;
			SetColor();
		}

		/// <summary>
		/// Method for determing the current highest activated layer
		/// </summary>
		private void SetColor()
		{

			if ( TargetGraphic == null )
				return;

			// Scans from Top down, so click beats hover and hover beats base.
			for ( int i = 2; i >= 0; i-- )
			{
				if ( _layerControllers[ i ] )
				{
					// Restarts the tween from the graphic's current colour, so switching midway
					// blends smoothly.
					_currentTween = 0.0f;
					_startColor = TargetGraphic.color;
					_targetColor = _layers[ i ];
					return;
				}
			}
		}

		private float _currentTween;
		private Color _targetColor;
		private Color _startColor;
		private bool _initialized;

		private void Update()
		{
			if ( Input.GetMouseButtonDown( 1 ) && !Utils.IsPointerOverUI() && !EditMode.IsAnyEditModeCurrentlyActive() )
			{
				Deselect();
			}

			if ( !IsDirty() )
			{
				return;
			}

			if ( Time.timeScale > 0.0f )
			{
				// With TweenSpeed 0.1 and a 60 fps frame the tween advances about 0.167 per frame,
				// finishing in about six frames.
				_currentTween += Mathf.Clamp01( ( 1.0f / TweenSpeed ) * Time.deltaTime );
			}
			else
			{
				// While paused a fixed frame step of about 1/60 s is used so the colour still
				// animates.
				_currentTween += Mathf.Clamp01( ( 1.0f / TweenSpeed ) * 0.0167f );
			}

			TargetGraphic.color = Color.Lerp( _startColor, _targetColor, _currentTween );
		}

		/// <summary>
		/// Method used to flag if some method in Update should be executed
		/// </summary>
		protected virtual bool IsDirty()
		{
			return _currentTween < 1.0;
		}

		/// <summary>
		/// Method to be called to update the colors
		/// </summary>
		public void UpdateColors()
		{
			_layers.Clear();
			_layers.Add( NormalColor );
			_layers.Add( HoverColor );
			_layers.Add( ClickColor );
		}

		/// <summary>
		/// Method to be called to reset the color
		/// </summary>
		public void ResetColor()
		{
			TargetGraphic.color = NormalColor;
			_startColor = _targetColor = NormalColor;
		}

		public void OnPointerEnter( PointerEventData eventData )
		{
			SetLayer( ColorLayer.Middle, true );
		}

		public void OnPointerExit( PointerEventData eventData )
		{
			SetLayer( ColorLayer.Middle, false );
		}

		public void OnPointerDown( PointerEventData eventData )
		{
			SetLayer( ColorLayer.Top, true );
		}

		public void OnPointerUp( PointerEventData eventData )
		{
			// Selectable controllers keep the click colour through the shared selection instead of
			// releasing it.
			if ( Selectable )
			{
				if ( _selectedNewVisualController != null )
					_selectedNewVisualController( gameObject );
			}
			else
			{
				SetLayer( ColorLayer.Top, false );
			}
		}

		public void OnPointerClick( PointerEventData eventData )
		{
		}

		private bool selected = false;

		/// <summary>
		/// Method called when a new VisualController is selected
		/// </summary>
		private void OnSelectedNewVisualController( GameObject go )
		{
			if ( go == gameObject )
			{
				selected = true;
				SetLayer( ColorLayer.Top, true );
				return;
			}

			// Only the previously selected controller resets, clearing hover and click back to the
			// base colour.
			if ( selected )
			{
				selected = false;
				SetLayer( ColorLayer.Base, true );
				SetLayer( ColorLayer.Middle, false );
				SetLayer( ColorLayer.Top, false );
				OnPointerExit( null );
			}
		}
	}
}
