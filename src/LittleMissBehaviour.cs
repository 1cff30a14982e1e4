using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the game's scripts: typed shortcuts to the components on the same object. Each is
/// looked up on first use, so subclasses can read them in their own Awake without calling a base
/// one; a missing component is looked up again on the next use.
/// </summary>
public class LittleMissBehaviour : MonoBehaviour
{
	AudioSource _audio;
	Camera _camera;
	Collider2D _collider2D;
	Renderer _renderer;
	ParticleSystem _particleSystem;
	SpriteRenderer _spriteRenderer;
	MeshFilter _meshFilter;
	Text _text;

	public AudioSource audio { get { if (_audio == null) _audio = GetComponent<AudioSource>(); return _audio; } }
	public Camera camera { get { if (_camera == null) _camera = GetComponent<Camera>(); return _camera; } }
	public Collider2D collider2D { get { if (_collider2D == null) _collider2D = GetComponent<Collider2D>(); return _collider2D; } }
	public Renderer renderer { get { if (_renderer == null) _renderer = GetComponent<Renderer>(); return _renderer; } }
	public ParticleSystem particleSystem { get { if (_particleSystem == null) _particleSystem = GetComponent<ParticleSystem>(); return _particleSystem; } }
	public SpriteRenderer spriteRenderer { get { if (_spriteRenderer == null) _spriteRenderer = GetComponent<SpriteRenderer>(); return _spriteRenderer; } }
	public MeshFilter meshFilter { get { if (_meshFilter == null) _meshFilter = GetComponent<MeshFilter>(); return _meshFilter; } }
	public Text text { get { if (_text == null) _text = GetComponent<Text>(); return _text; } }
}
