/*
 * A WinForms panel that draws a layered EConstruction in one of three styles, a rotatable 3D
 * cuboid, a 2D section through the whole construction or a 2D view of the parts of one layer, and
 * lets the user select and reorder layers with the mouse. Setting eConstr or most display
 * properties runs InitializeGraphics: it builds a display construction in eConstrDraw, widens
 * layers too thin to see, fills the cuboid faces and the two VirtualDrawingArea rectangle lists,
 * and derives the pixel layout in layerRect and coordinates2D. OnPaint only dispatches to the
 * drawer for the current DrawingStyle, which reads that prepared state. Mouse handlers are
 * attached on a press and removed on release: a press picks the layer under the cursor and raises
 * LayerChanged, a drag of more than 2 pixels shows a drop marker, and the release renumbers
 * layerNo or posInLayer in _eConstr itself, rebuilds and raises EConstructionChanged. In 3D,
 * dragging rotates or pans and the wheel zooms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using ZENTEFEN.PDM;

namespace ZENTEFEN.Database
{
	/// <summary>
	/// Panel with user painting whose drawing state lives in the fields below; that state is
	/// rebuilt by InitializeGraphics and AdjustPanel, not while painting.
	/// </summary>
	public class EPanel : Panel
	{
		private Color color3DBorders = Color.Black;
		private bool draw3DBorders;
		/// <summary>
		/// Built in the constructor with this panel and handed to both VirtualDrawingAreas and the
		/// cuboid, so angles, scale, centre, caption settings and the current DrawingStyle are
		/// shared by every drawer.
		/// </summary>
		public readonly EConstructionDrawingParameters drawingParameters;
		private bool drawToScale;
		/// <summary>
		/// Chooses how paddingBottom is computed; the constructor overwrites this initial value
		/// with its printMode argument, which defaults to DISPLAY.
		/// </summary>
		public EPanelPrintMode ePanelPrintMode = EPanelPrintMode.PRINT;
		private bool omitThinCaptions;

		/// <summary>
		/// Pixel rectangle set by AdjustPanel that the 2D views fill. Rectangle positions are
		/// stored as fractions 0..1 and become pixels as layerRect.Left + fraction *
		/// layerRect.Width, and likewise for top and height.
		/// </summary>
		private Rectangle layerRect;
		/// <summary>
		/// Rectangles of the parts of the layer numbered layerNo, used by the layer view; created
		/// in the drawingStyle setter.
		/// </summary>
		private VirtualDrawingArea layerVda;
		/// <summary>
		/// Rectangles of every part of every layer, used by the construction view; it also holds
		/// the Gefach caption dictionary filled by ResetGefachCaptionInfo.
		/// </summary>
		private VirtualDrawingArea constructionLayersVda;
		private EConstruction _eConstr;
		/// <summary>
		/// Taken from _eConstr, not from the display copy, when a drag starts; the mouse-up
		/// handlers renumber it and its neighbours.
		/// </summary>
		private EConstructionLayer moveSourceLayer;
		/// <summary>
		/// Drop target between two neighbours, set while dragging: the LayerNo pair for whole
		/// layers, the PosInLayer pair for parts within a layer. A 0 in the first of a pair means
		/// drop before the first, a 0 in the second means drop after the last, otherwise the item
		/// goes into the gap between the two numbers.
		/// </summary>
		private int moveTargetLayerNo1;
		private int moveTargetLayerNo2;
		private int moveTargetPosInLayer1;
		private int moveTargetPosInLayer2;
		public Cuboid cuboid;
		/// <summary>
		/// Position of the last press, used for the 2-pixel drag threshold in 2D, and of the last
		/// move in 3D, where it gives each event's delta.
		/// </summary>
		private int mouseX;
		private int mouseY;
		/// <summary>
		/// Pixel boundaries that the drop marker snaps to: 0, the start of each distinct rectangle
		/// along the drag axis, the end of layerRect and the panel edge; filled by
		/// InitCoordinates2D.
		/// </summary>
		private readonly List<int> coordinates2D = new List<int>();
		/// <summary>
		/// Compared with e.Button in the 3D move handler by equality, so a drag with two buttons
		/// held matches neither unless a property is set to that combination.
		/// </summary>
		private MouseButtons _rotateButton = MouseButtons.Left;
		private MouseButtons _moveButton = MouseButtons.Middle;

		private bool _showAxes = false;
		/// <summary>
		/// Setting it only repaints; the cuboid's axes flag is copied during InitializeGraphics and
		/// the extra room for axes is made in AdjustPanel, so both follow on the next rebuild or
		/// resize.
		/// </summary>
		public bool showAxes
		{
			get => _showAxes;
			set
			{
				if (_showAxes == value) return;
				_showAxes = value;
				Invalidate();
			}
		}


		/// <summary>
		/// Pair of layer number and part position stored in SelectedLayers.
		/// </summary>
		public class LayerIdentifier
		{
			public int layerNo;
			public int posInLayer;
			public LayerIdentifier(int layerNo, int posInLayer)
			{
				this.layerNo = layerNo;
				this.posInLayer = posInLayer;
			}
		}

		private List<LayerIdentifier> _selectedLayers = new List<LayerIdentifier>();
		public List<LayerIdentifier> SelectedLayers => _selectedLayers;

		public event EventHandler SelectedLayersChanged;

		/// <summary>
		/// Repaints before notifying handlers.
		/// </summary>
		protected virtual void OnSelectedLayersChanged(EventArgs e)
		{
			Invalidate();
			SelectedLayersChanged?.Invoke(this, e);
		}

		private bool _multiSelect = false;
		/// <summary>
		/// Switching it off trims SelectedLayers to its first entry, e.g. three selected layers
		/// become just the first one; switching it on changes nothing. The trim does not raise
		/// SelectedLayersChanged.
		/// </summary>
		public bool MultiSelect
		{
			get => _multiSelect;
			set
			{
				if (_multiSelect == value) return;
				_multiSelect = value;
				if (!_multiSelect && SelectedLayers.Count > 0)
				{
					LayerIdentifier li = SelectedLayers[0];
					SelectedLayers.Clear();
					SelectedLayers.Add(li);
				}
			}
		}

		private bool _markLayer = false;
		/// <summary>
		/// The setter rebuilds the graphics even when the value is unchanged.
		/// InitializeGraphics_eConstr sets _markLayer back to true as soon as the display
		/// construction has any layer number, so false only lasts while there are none.
		/// </summary>
		public bool markLayer
		{
			get => _markLayer;
			set
			{
				_markLayer = value;
				InitializeGraphics();
			}
		}

		private bool _draw3dProportional = true;//4066 True: Das Bauteil wird wird proportional zu seinen Abmessungen gezeichnet
		/// <summary>
		/// Only the 3D cuboid uses this flag, so graphics are rebuilt only in Draw3D; the other
		/// styles pick the change up at their next rebuild.
		/// </summary>
		public bool draw3dProportional
		{
			get => _draw3dProportional;
			set
			{
				if (_draw3dProportional == value) return;
				_draw3dProportional = value;
				if (drawingStyle == DrawingStyle.Draw3D) InitializeGraphics();
			}
		}

		private bool _readOnly = true;
		/// <summary>
		/// While true, a press in 2D still selects a layer, but no drag handler is attached, so
		/// layers cannot be reordered.
		/// </summary>
		public bool readOnly
		{
			get => _readOnly;
			set => _readOnly = value;
		}

		/// <summary>
		/// Factor by which AdjustPanel enlarges the cuboid diagonal when axes are shown; 1.2
		/// shrinks the 3D scale to 1/1.2 of the value without axes. It is also copied to the cuboid
		/// during a rebuild.
		/// </summary>
		public double axesRelativeLength = 1.2;

		private bool _markLayersWithMouse;
		/// <summary>
		/// Gate for the layerNo and posInLayer setters: while false, assignments to them are
		/// ignored. The constructor sets it to true.
		/// </summary>
		public bool markLayersWithMouse
		{
			get => _markLayersWithMouse;
			set => _markLayersWithMouse = value;
		}

		/// <summary>
		/// paddingLeft and paddingRight cache twice this font's height on their first read, so
		/// changing the font afterwards leaves those paddings as they were.
		/// </summary>
		public Font captionFont
		{
			get => drawingParameters.captionFont;
			set
			{
				if (drawingParameters.captionFont == value) return;
				drawingParameters.captionFont = value;
				Invalidate();
			}
		}

		public Color captionColor
		{
			get => drawingParameters.captionColor;
			set
			{
				if (drawingParameters.captionColor == value) return;
				drawingParameters.captionColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// AdjustPanel and paddingBottom read this flag, but the setter only repaints, so the
		/// layout follows on the next AdjustPanel.
		/// </summary>
		[Description("show captions in 2D"), DefaultValue(true)]
		public bool showCaptions
		{
			get => drawingParameters.showCaptions;
			set
			{
				if (drawingParameters.showCaptions == value) return;
				drawingParameters.showCaptions = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Stretch factors for the two 2D views; AdjustPanel multiplies the free pixel width and
		/// height by them. Only scaleX2DConstruction repaints when it changes.
		/// </summary>
		public double scaleY2DLayer = 1.0;
		public double scaleZ2DLayer = 1.0;

		private double _scaleX2DConstruction = 1.0;
		public double scaleX2DConstruction
		{
			get => _scaleX2DConstruction;
			set
			{
				if (_scaleX2DConstruction == value) return;
				_scaleX2DConstruction = value;
				Invalidate();
			}
		}
		public double scaleY2DConstruction = 1.0;
		public double scaleZ2DConstruction = 1.0;
		/// <summary>
		/// Used by AdjustPanel only for the horizontal position of layerRect; the vertical part of
		/// the value has no effect there.
		/// </summary>
		public ContentAlignment alignment = ContentAlignment.MiddleCenter;

		private int _layerNo;
		/// <summary>
		/// The getter resets a number unknown to the display construction's layer index to 0, so
		/// after layers are removed the view falls back to 0. The setter is ignored while
		/// markLayersWithMouse is false; in the layer view it rebuilds the graphics, because
		/// layerList and the layer rectangles depend on the number.
		/// </summary>
		public int layerNo
		{
			get
			{
				if (!eConstrDraw.layerDict.ContainsKey(_layerNo))
					_layerNo = 0;
				return _layerNo;
			}
			set
			{
				if (!_markLayersWithMouse || _layerNo == value) return;
				_layerNo = value;
				if (drawingStyle == DrawingStyle.Draw2DLayer) InitializeGraphics();
				Invalidate();
			}
		}

		private int _posInLayer;
		/// <summary>
		/// Same gate as layerNo; it only repaints, as the part position only changes which
		/// rectangle is highlighted.
		/// </summary>
		public int posInLayer
		{
			get => _posInLayer;
			set
			{
				if (!_markLayersWithMouse || _posInLayer == value) return;
				_posInLayer = value;
				Invalidate();
			}
		}

		private bool _markWholeLayer = true;
		/// <summary>
		/// In the construction view a click then stores posInLayer 0 instead of the clicked part.
		/// </summary>
		public bool markWholeLayer
		{
			get => _markWholeLayer;
			set
			{
				if (_markWholeLayer == value) return;
				_markWholeLayer = value;
				Invalidate();
			}
		}


		private int _minPixelSize = 5;
		/// <summary>
		/// Smallest size in pixels EnlargeThinLayers lets a layer or part have on screen; a change
		/// rebuilds the graphics.
		/// </summary>
		public int minPixelSize
		{
			get => _minPixelSize;
			set
			{
				if (_minPixelSize == value) return;
				_minPixelSize = value;
				InitializeGraphics();
			}
		}

		private bool _enlargeThinLayers = true;
		/// <summary>
		/// Enables EnlargeThinLayers during every rebuild and a full rebuild on every resize.
		/// </summary>
		public bool enlargeThinLayers
		{
			get => _enlargeThinLayers;
			set
			{
				if (_enlargeThinLayers == value) return;
				_enlargeThinLayers = value;
				InitializeGraphics();
			}
		}

		/// <summary>
		/// Guards against a missing drawingParameters; a change rebuilds the graphics and repaints.
		/// </summary>
		public bool plain2D
		{
			get => drawingParameters != null && drawingParameters.Plain2D;
			set
			{
				if (drawingParameters == null || drawingParameters.Plain2D == value) return;
				drawingParameters.Plain2D = value;
				InitializeGraphics();
				Invalidate();
			}
		}

		/// <summary>
		/// Cut plane for the construction view; three is a second name for XZ, not a third value.
		/// </summary>
		public enum Plains
		{
			XY,
			XZ,
			three = XZ
		}
		Plains _draw2DConstructionPlain = Plains.XY;
		/// <summary>
		/// Decides which parts are stacked by width and which frame layers get transverse wood
		/// hatching in CreateRectListFromConstructionsLayers, which total width AdjustPanel uses,
		/// and which frame parts ResetGefachCaptionInfo reads.
		/// </summary>
		public Plains draw2DConstructionPlain
		{
			get => _draw2DConstructionPlain;
			set
			{
				if (_draw2DConstructionPlain == value) return;
				_draw2DConstructionPlain = value;
				InitializeGraphics();
			}
		}
		/// <summary>
		/// Display construction that every drawer reads; it is refilled by
		/// CreateEConstructionDrawFromSymmetry on each rebuild.
		/// </summary>
		readonly EConstructionDraw eConstrDraw = new EConstructionDraw();

		/// <summary>
		/// Holds the display construction plus an index of its layers by layerNo, then posInLayer.
		/// Assigning eConstr rebuilds the index; if two layers share both numbers, the later one in
		/// layerList wins.
		/// </summary>
		private class EConstructionDraw
		{
			private EConstruction _eConstr;
			public EConstruction eConstr
			{
				get => _eConstr;
				set
				{
					_eConstr = value;
					layerDict.Clear();
					foreach (EConstructionLayer l in _eConstr.layerList)
					{
						if (!layerDict.ContainsKey(l.layerNo))
							layerDict[l.layerNo] = new Dictionary<int, EConstructionLayer>();
						layerDict[l.layerNo][l.posInLayer] = l;
					}
				}
			}

			public readonly Dictionary<int, Dictionary<int, EConstructionLayer>> layerDict = new Dictionary<int, Dictionary<int, EConstructionLayer>>();
		}

		/// <summary>
		/// Parts of the current layer in the display construction, refreshed by InitializeGraphics;
		/// null until the first rebuild with a construction.
		/// </summary>
		public EList<EConstructionLayer> layerList { get; private set; }
		/// <summary>
		/// The setter rebuilds all graphics before raising EConstructionChanged, so handlers
		/// already see the new layout. With null, InitializeGraphics only repaints and the previous
		/// display data stays in place.
		/// </summary>
		public EConstruction eConstr
		{
			get => _eConstr;
			set
			{
				_eConstr = value;
				InitializeGraphics();
				OnEConstructionChanged(new EConstructionChangedEventArgs(_eConstr));
			}
		}

		protected virtual void OnEConstructionChanged(EConstructionChangedEventArgs e)
		{
			EConstructionChanged?.Invoke(this, e);
		}

		/// <summary>
		/// The setter creates the two drawing areas when they are missing, shows the SizeAll cursor
		/// in 3D and the default cursor otherwise, then lays out, rebuilds and repaints. The 2D
		/// mouse handlers treat the default cursor as no drag in progress, so this reset matters
		/// when switching styles.
		/// </summary>
		public DrawingStyle drawingStyle
		{
			get => drawingParameters.DrawingStyle;
			set
			{
				if (drawingParameters.DrawingStyle == value) return;
				drawingParameters.DrawingStyle = value;
				if (layerVda == null)
					layerVda = new VirtualDrawingArea(drawingParameters);
				if (constructionLayersVda == null)
					constructionLayersVda = new VirtualDrawingArea(drawingParameters);
				Cursor = drawingParameters.DrawingStyle == DrawingStyle.Draw3D ? Cursors.SizeAll : Cursors.Default;
				AdjustPanel();
				InitializeGraphics();
				Invalidate();
			}
		}

		public event EventHandler<LayerChangedEventArgs> LayerChanged;

		/// <summary>
		/// Ends a drag within one layer. SizeAll means the move handler saw a real drag; if a
		/// marker was shown, parts are renumbered so positions stay 1..n. With the default cursor
		/// it was a plain click and only the move handler is detached. Example with parts 1..5:
		/// dragging part 2 into the gap between 3 and 4 turns old 3 into 2 and part 2 into 3.
		/// </summary>
		private void EPanel_MouseUp_Draw2DLayer(object sender, MouseEventArgs e)
		{
			if (Cursor == Cursors.SizeAll)
			{
				MouseMove -= EPanel_MouseMove_Draw2DLayer;
				if (marker.visible)
				{
					int oLayerNo = moveSourceLayer.layerNo;
					int oPosInLayer = moveSourceLayer.posInLayer;
					// Drop at the front: every part before the source moves back by one, e.g.
					// dragging part 3 of four gives 1→2, 2→3, and the source becomes 1.
					if (moveTargetPosInLayer1 == 0)
					{
						foreach (EConstructionLayer el in _eConstr.layerList)
						{
							if (el.layerNo == oLayerNo)
								if (el.posInLayer < oPosInLayer)
									el.posInLayer++;
						}
						moveSourceLayer.posInLayer = 1;
						_posInLayer = 1;
					}
					else if (moveTargetPosInLayer2 == 0)
					{
						// Drop at the end: parts after the source move forward by one and the
						// source takes the highest old position, e.g. dragging part 2 of four
						// gives 3→2, 4→3, and the source becomes 4.
						int newMaxPosInLayer = oPosInLayer;
						foreach (EConstructionLayer el in _eConstr.layerList)
						{
							if (el.layerNo == oLayerNo)
								if (el.posInLayer > oPosInLayer)
								{
									newMaxPosInLayer = Math.Max(newMaxPosInLayer, el.posInLayer);
									el.posInLayer--;
								}
						}
						moveSourceLayer.posInLayer = newMaxPosInLayer;
					}
					else
					{
						// Only parts strictly between the source and the gap shift; the source
						// takes the number of the gap neighbour nearer its old position. Example:
						// dragging part 4 into the gap between 1 and 2 moves parts 2 and 3 up by
						// one and gives the source 2.
						foreach (EConstructionLayer el in _eConstr.layerList)
						{
							if (el.layerNo == oLayerNo)
							{
								if (oPosInLayer < moveTargetPosInLayer1)
								{
									if (el.posInLayer > oPosInLayer && el.posInLayer < moveTargetPosInLayer2)
										el.posInLayer--;
								}
								else
								{
									if (el.posInLayer < oPosInLayer && el.posInLayer > moveTargetPosInLayer1)
										el.posInLayer++;
								}
							}
						}
						if (oPosInLayer < moveTargetPosInLayer1)
							moveSourceLayer.posInLayer = moveTargetPosInLayer1;
						else
							moveSourceLayer.posInLayer = moveTargetPosInLayer2;
					}
					// Sets the backing fields directly, bypassing the markLayersWithMouse gate, so
					// the moved part stays highlighted; then it re-sorts, rebuilds and notifies.
					marker.draw = marker.visible = false;
					_layerNo = moveSourceLayer.layerNo;
					_posInLayer = moveSourceLayer.posInLayer;
					_eConstr.SortLayerList();
					InitializeGraphics();
					Invalidate();
					OnEConstructionChanged(new EConstructionChangedEventArgs(_eConstr));
				}
			}
			else if (Cursor == Cursors.Default)
			{
				MouseMove -= EPanel_MouseMove_Draw2DLayer;
			}
			Cursor = Cursors.Default;
		}

		public event EventHandler<EConstructionChangedEventArgs> EConstructionChanged;

		/// <summary>
		/// Ends a drag of a whole layer, all its parts, to a new layer number, with the same target
		/// convention as the part drag. The moved layer is first marked -1 so its neighbours can
		/// shift without colliding, then given its final number. Example with layers 1..4: dragging
		/// 2 to the end gives 3→2, 4→3 and the moved layer 4; dragging 4 into the gap between 1 and
		/// 2 gives 2→3, 3→4 and the moved layer 2.
		/// </summary>
		private void EPanel_MouseUp_Draw2DConstruction(object sender, MouseEventArgs e)
		{
			if (Cursor == Cursors.SizeAll)
			{
				MouseMove -= EPanel_MouseMove_Draw2DConstruction;

				if (marker.draw)
				{
					// PrepareDictShiftCorrection runs before any number changes and
					// DoDictShiftCorrection after sorting; the renumbering has to stay between
					// them.
					_eConstr.PrepareDictShiftCorrection();
					{
						int oLayerNo = moveSourceLayer.layerNo;
						int oPosInLayer = moveSourceLayer.posInLayer;
						if (moveTargetLayerNo1 == 0)
						{
							foreach (EConstructionLayer el in _eConstr.layerList)
							{
								if (el.layerNo == oLayerNo)
									el.layerNo = -1;
							}
							foreach (EConstructionLayer el in _eConstr.layerList)
							{
								// The check for > 0 keeps the -1 marker out of the shift.
								if (el.layerNo > 0 && el.layerNo < oLayerNo)
									el.layerNo++;
							}
							foreach (EConstructionLayer el in _eConstr.layerList)
							{
								if (el.layerNo == -1)
									el.layerNo = 1;
							}
						}
						else if (moveTargetLayerNo2 == 0)
						{
							// The highest number among the other layers, read after the source is
							// marked -1, becomes the moved layer's number once the layers behind
							// it have closed the gap.
							int newMaxLayerNo = 0;
							foreach (EConstructionLayer el in _eConstr.layerList)
							{
								if (el.layerNo == oLayerNo)
									el.layerNo = -1;
								newMaxLayerNo = Math.Max(newMaxLayerNo, el.layerNo);
							}
							foreach (EConstructionLayer el in _eConstr.layerList)
							{
								if (el.layerNo > oLayerNo)
									el.layerNo--;
							}
							foreach (EConstructionLayer el in _eConstr.layerList)
							{
								if (el.layerNo == -1)
									el.layerNo = newMaxLayerNo;
							}
						}
						else
						{
							foreach (EConstructionLayer el in _eConstr.layerList)
							{
								if (el.layerNo == oLayerNo)
									el.layerNo = -1;
							}
							foreach (EConstructionLayer el in _eConstr.layerList)
							{
								if (moveTargetLayerNo1 > oLayerNo)
								{
									if (el.layerNo > oLayerNo && el.layerNo < moveTargetLayerNo2)
										el.layerNo--;
								}
								else
								{
									if (el.layerNo < oLayerNo && el.layerNo > moveTargetLayerNo1)
										el.layerNo++;
								}
							}
							foreach (EConstructionLayer el in _eConstr.layerList)
							{
								if (el.layerNo == -1)
								{
									if (moveTargetLayerNo1 > oLayerNo)
										el.layerNo = moveTargetLayerNo1;
									else
										el.layerNo = moveTargetLayerNo2;
								}
							}
						}
						marker.draw = marker.visible = false;
						_layerNo = moveSourceLayer.layerNo;
						_posInLayer = moveSourceLayer.posInLayer;
						_eConstr.SortLayerList();
						_eConstr.DoDictShiftCorrection();
						InitializeGraphics();
						Invalidate();
						OnEConstructionChanged(new EConstructionChangedEventArgs(_eConstr));
					}
				}
			}
			else
			{
				MouseMove -= EPanel_MouseMove_Draw2DConstruction;
			}

			Cursor = Cursors.Default;
		}


		/// <summary>
		/// Recomputes the layout; OnResize below does the same and may also rebuild the graphics.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			AdjustPanel();
		}

		/// <summary>
		/// Left button only. Stores the press position for the drag threshold and selects the part
		/// under the cursor through the gated setters. LayerChanged is raised only if the selection
		/// changed; for a compound material the event carries an extra 0.
		/// </summary>
		private void EPanel_MouseDown_Draw2DLayer(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) return;
			Focus();
			mouseX = e.X;
			mouseY = e.Y;

			if (Cursor == Cursors.Default)
			{
				LayerRectangle.LayerInfo layer = GetLayerFromXY(e.X, e.Y);
				if (layer != null)
				{
					if (layerNo != layer.layerNo || posInLayer != layer.posInLayer)
					{
						layerNo = layer.layerNo;
						posInLayer = layer.posInLayer;
						var args = layer.compoundMaterial ? new LayerChangedEventArgs(layerNo, posInLayer, 0) : new LayerChangedEventArgs(layerNo, posInLayer);
						OnLayerChanged(args);
					}

					if (!readOnly)
					{
						// The drag source is looked up in _eConstr, so a completed drag changes
						// the caller's construction, not the display copy.
						moveSourceLayer = _eConstr.GetLayer(layerNo, posInLayer);
						MouseMove += EPanel_MouseMove_Draw2DLayer;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds coordinates2D from the current rectangle lists and layerRect. In the layer view
		/// the axis is x for orthogonal parts and y otherwise; the construction view always uses x.
		/// Example: layerRect left 20 and width 200 with rectangles starting at 0, 0.25 and 0.75
		/// gives 0, 20, 70, 170, 220, Width, so the part at position p spans entries p and p+1.
		/// Without rectangles or a first part, the list keeps its old content.
		/// </summary>
		private void InitCoordinates2D()
		{
			if (drawingStyle == DrawingStyle.Draw2DLayer)
			{
				if (layerVda.lstRectangles.Count > 0)
				{
					EConstructionLayer firstL = _eConstr.GetLayer(layerNo, 1);
					if (firstL != null)
					{
						bool isOrthogonal = firstL.isOrthogonal;
						coordinates2D.Clear();
						coordinates2D.Add(0);
						foreach (var layerRectangle in layerVda.lstRectangles)
						{
							int x;
							if (isOrthogonal || drawingStyle == DrawingStyle.Draw2DConstruction)
							{
								x = (int)(layerRect.Left + layerRectangle.drawingInfo.left * layerRect.Width);
							}
							else
							{
								x = (int)(layerRect.Top + layerRectangle.drawingInfo.top * layerRect.Height);
							}
							// Starts that are already listed are skipped, so rectangles sharing an
							// edge add one boundary only.
							if (!coordinates2D.Contains(x))
								coordinates2D.Add(x);
						}
						if (isOrthogonal)
							coordinates2D.Add(layerRect.Right);
						else
							coordinates2D.Add(layerRect.Bottom);
						// The last entry is the panel width for orthogonal parts and the panel
						// height otherwise, matching the drag axis.
						coordinates2D.Add(!isOrthogonal ? Height : Width);
					}
				}
			}
			else if (drawingStyle == DrawingStyle.Draw2DConstruction && constructionLayersVda.lstRectangles.Count > 0)
			{
				coordinates2D.Clear();
				coordinates2D.Add(0);
				foreach (var layerRectangle in constructionLayersVda.lstRectangles)
				{
					int x = (int)(layerRect.Left + layerRectangle.drawingInfo.left * layerRect.Width);
					if (!coordinates2D.Contains(x))
						coordinates2D.Add(x);
				}
				coordinates2D.Add(layerRect.Right);
				coordinates2D.Add(Width);
			}
		}

		/// <summary>
		/// Hit test against the rectangle list of the current 2D view. Each rectangle is grown by
		/// one pixel on every side, because Rectangle.IntersectsWith with an empty rectangle at the
		/// point is true only strictly inside; the first hit in list order wins. Returns the
		/// original layer's info, or null when no layer is under the point.
		/// </summary>
		private LayerRectangle.LayerInfo GetLayerFromXY(int X, int Y)
		{
			LayerRectangle.LayerInfo layerInfo = null;

			VirtualDrawingArea vda = drawingStyle == DrawingStyle.Draw2DConstruction ? constructionLayersVda : layerVda;

			foreach (var layerRectangle in vda.lstRectangles)
			{
				var rect = new Rectangle(
					(int) (layerRect.Left + layerRectangle.drawingInfo.left*layerRect.Width) - 1,
					(int) (layerRect.Top + layerRectangle.drawingInfo.top*layerRect.Height) - 1,
					(int) (layerRectangle.drawingInfo.width*layerRect.Width) + 2,
					(int) (layerRectangle.drawingInfo.height*layerRect.Height) + 2);

				if (rect.IntersectsWith(new Rectangle(X, Y, 0, 0)))
				{
					layerInfo = layerRectangle.originalLayerInfo;
					break;
				}
			}
			return layerInfo;
		}

		/// <summary>
		/// Like the layer-view press, but the drag source is part 1 of the clicked layer, standing
		/// for the whole layer. With markWholeLayer the stored part is 0, which never equals a
		/// clicked part number, so LayerChanged is raised on every click.
		/// </summary>
		private void EPanel_MouseDown_Draw2DConstruction(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) return;

			Focus();
			mouseX = e.X;
			mouseY = e.Y;

			if (Cursor == Cursors.Default)
			{
				LayerRectangle.LayerInfo layer = GetLayerFromXY(e.X, e.Y);
				if (layer != null)
				{
					if (layerNo != layer.layerNo || posInLayer != layer.posInLayer)
					{
						layerNo = layer.layerNo;
						posInLayer = markWholeLayer ? 0 : layer.posInLayer;
						var args = layer.compoundMaterial ? new LayerChangedEventArgs(layerNo, posInLayer, 0) : new LayerChangedEventArgs(layerNo, posInLayer);
						OnLayerChanged(args);
					}

					if (!readOnly)
					{
						moveSourceLayer = _eConstr.GetLayer(layerNo, 1);
						MouseMove += EPanel_MouseMove_Draw2DConstruction;
					}
				}
			}
		}

		protected virtual void OnLayerChanged(LayerChangedEventArgs e)
		{
			LayerChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Until the pointer has moved more than 2 pixels from the press (x distance plus y
		/// distance) it only checks that threshold; after that it switches to SizeAll and on each
		/// move snaps a vertical marker to the layer boundary nearest e.X.
		/// </summary>
		private void EPanel_MouseMove_Draw2DConstruction(object sender, MouseEventArgs e)
		{
			if (Cursor == Cursors.Default)
			{
				if (Math.Abs(e.X - mouseX) + Math.Abs(e.Y - mouseY) > 2)
				{
					Cursor = Cursors.SizeAll;
				}
			}
			else
			{
				// pList collects the pixel start of each layer number: 0, the start of layer 1,
				// layer 2 and so on, then layerRect's right edge and the panel width, so pList[n]
				// and pList[n+1] bound layer n. coordinateIndex walks coordinates2D and advances
				// once per new pair of layer and part 1, or for each compound-material part 1.
				List<int> pList = new List<int> { coordinates2D[0] };

				int maxLayerNo = 0;
				int coordinateIndex = 0;
				int currentLayerNo = 0;
				List<string> foundNoCombinations = new List<string>();

				for (int i = 0; i < constructionLayersVda.lstRectangles.Count; i++)
				{
					LayerRectangle lr = constructionLayersVda.lstRectangles[i];
					int lNo = lr.originalLayerInfo.layerNo;
					int pNo = lr.originalLayerInfo.posInLayer;
					string key = $"{lNo}, {pNo}";
					maxLayerNo = Math.Max(maxLayerNo, lNo);
					if (pNo == 1)
					{
						if (i == 0 || currentLayerNo < lNo)
						{
							pList.Add(coordinates2D[coordinateIndex + 1]);
							currentLayerNo = lNo;
						}
						if (!foundNoCombinations.Contains(key) || lr.originalLayerInfo.compoundMaterial)
						{
							coordinateIndex++;
						}
					}

					if (!foundNoCombinations.Contains(key))
						foundNoCombinations.Add(key);
				}
				pList.Add(coordinates2D[coordinates2D.Count - 2]);
				pList.Add(coordinates2D[coordinates2D.Count - 1]);

				// Picks the segment whose midpoints enclose e.X. Example: pList 0, 20, 60, 120,
				// 200, 300 and e.X 100 lie between the midpoints 90 and 160, so i is 3, the marker
				// goes to 120 and the targets are 2 and 3. Segments 0 and 1 mean the front, and i
				// = Count - 2 means after the last layer.
				for (int i = 0; i + 1 < pList.Count; i++)
				{
					int v = e.X;
					if ((i == 0 || v >= (pList[i - 1] + pList[i]) / 2) && (i + 1 == pList.Count || v < (pList[i] + pList[i + 1]) / 2))
					{
						int val;
						int mtpl1;
						int mtpl2;
						if (i <= 1)
						{
							val = pList[1];
							mtpl1 = 0;
							mtpl2 = 1;
						}
						else if (i + 2 == pList.Count)
						{
							val = pList[pList.Count - 2];
							mtpl1 = i - 1;
							mtpl2 = 0;
						}
						else
						{
							val = pList[i];
							mtpl1 = i - 1;
							mtpl2 = i;
						}

						// No marker when the boundary is the source layer's own start or end,
						// since a drop there changes nothing; the marker and targets then keep
						// their last values.
						if (val != pList[moveSourceLayer.layerNo] && val != pList[moveSourceLayer.layerNo + 1])
						{
							moveTargetLayerNo1 = mtpl1;
							moveTargetLayerNo2 = mtpl2;
							// A gap after the highest layer number or before layer 1 is recorded
							// as an end or front drop, which the mouse-up handler treats
							// separately.
							if (moveTargetLayerNo1 == maxLayerNo)
								moveTargetLayerNo2 = 0;
							else if (moveTargetLayerNo2 == 1)
								moveTargetLayerNo1 = 0;

							marker.point1 = new Point(val, 0);
							marker.point2 = new Point(val, Height);
							marker.draw = marker.visible = true;
							Invalidate();
						}
					}
				}
			}
		}

		/// <summary>
		/// Part drag inside one layer: the same snapping as in the construction view, but directly
		/// on coordinates2D, along x for orthogonal parts and along y otherwise. Dragging only
		/// starts when the panel is writable, showSymmetric is off and the layer has more than one
		/// part; otherwise the cursor stays default and the release just detaches this handler.
		/// </summary>
		private void EPanel_MouseMove_Draw2DLayer(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) return;

			EConstruction eConstr = eConstrDraw.eConstr;
			bool rectsAreOrthogonal = eConstr.GetLayer(layerNo, 1).isOrthogonal;

			if (!_readOnly && !showSymmetric && eConstr.GetLayer(layerNo).Count > 1)
			{
				if (Cursor == Cursors.Default)
				{
					if (Math.Abs(e.X - mouseX) + Math.Abs(e.Y - mouseY) > 2)
					{
						Cursor = rectsAreOrthogonal ? Cursors.SizeAll : Cursors.SizeAll;
					}
				}
				else
				{
					for (int i = 0; i + 1 < coordinates2D.Count; i++)
					{
						int v = rectsAreOrthogonal ? e.X : e.Y;

						if ((i == 0 || v >= (coordinates2D[i - 1] + coordinates2D[i]) / 2) &&
							(i + 1 == coordinates2D.Count || v < (coordinates2D[i] + coordinates2D[i + 1]) / 2))
						{
							int val;
							int mtpl1, mtpl2;
							if (i <= 1)
							{
								val = coordinates2D[1];
								mtpl1 = 0;
								mtpl2 = 1;
							}
							else if (i + 2 == coordinates2D.Count)
							{
								val = coordinates2D[coordinates2D.Count - 2];
								// The second target 0 selects the end-drop branch on release; the
								// first is set to the number of parts.
								mtpl1 = layerVda.lstRectangles.Count;
								mtpl2 = 0;
							}
							else
							{
								val = coordinates2D[i];
								mtpl1 = i - 1;
								mtpl2 = i;
							}

							// Same check as in the construction view: the source part spans
							// entries posInLayer and posInLayer + 1, and a marker there would
							// change nothing.
							if (val != coordinates2D[moveSourceLayer.posInLayer] && val != coordinates2D[moveSourceLayer.posInLayer + 1])
							{
								moveTargetPosInLayer1 = mtpl1;
								moveTargetPosInLayer2 = mtpl2;

								if (rectsAreOrthogonal)
								{
									marker.point1 = new Point(val, 0);
									marker.point2 = new Point(val, Height);
								}
								else
								{
									marker.point1 = new Point(0, val);
									marker.point2 = new Point(Width, val);
								}
								marker.draw = marker.visible = true;
								Invalidate();
							}
						}
					}
				}
			}
		}

		public MouseButtons rotateButton
		{
			get => _rotateButton;
			set => _rotateButton = value;
		}
		public MouseButtons moveButton
		{
			get => _moveButton;
			set => _moveButton = value;
		}

		private bool _showSymmetric = true;

		private Marker marker = new Marker();
		/// <summary>
		/// Drop indicator, a 2-pixel black line from point1 to point2 drawn by DrawMarker while
		/// visible; this class always sets draw and visible together.
		/// </summary>
		private class Marker
		{
			public Point point1;
			public Point point2;
			public bool draw = false;
			public bool visible = false;
		}
		/// <summary>
		/// Rebuilds the display construction with or without the symmetric offset; while on, parts
		/// cannot be dragged in the layer view.
		/// </summary>
		public bool showSymmetric
		{
			get => _showSymmetric;
			set
			{
				if (_showSymmetric == value) return;
				_showSymmetric = value;
				InitializeGraphics();
			}
		}

		/// <summary>
		/// Fills eConstrDraw from eConstr. A null construction leaves it unchanged, and the layer
		/// view gets a DeepClone without changes. Otherwise each original layer is tagged with
		/// itself, because the rectangle builders read Tag as the original layer, and a simplified
		/// construction is built; border constructions are extended to their widest frame layers.
		/// SimplifyLayerList runs last, and assigning eConstrDraw.eConstr rebuilds its layer index.
		/// </summary>
		private static void CreateEConstructionDrawFromSymmetry(EConstruction eConstr, EConstructionDraw eConstrDraw, DrawingStyle style, bool symmetric)
		{
			if (eConstr == null) return;

			if (style == DrawingStyle.Draw2DLayer)
			{
				eConstrDraw.eConstr = (EConstruction)eConstr.DeepClone();
				return;//no alterations to contruction
			}


			foreach (EConstructionLayer l in eConstr.layerList)
				l.Tag = l;

			EConstruction drawConstruction = EConstruction.GetSimpleEConstruction(eConstr);
			EList<EConstructionLayer> layerList = drawConstruction.layerList;

			//create symmetry
			if (eConstr.isBorderConstruction)
			{
				double offsetX = 0;
				double offsetY = 0;
				var layers = new[]
				{
					new Dictionary<int, Dictionary<int, EConstructionLayer>>(),
					new Dictionary<int, Dictionary<int, EConstructionLayer>>()
				};
				foreach (EConstructionLayer l in layerList)
				{
					if (l.isFrameLayer)
					{
						var idx = l.isOrthogonal ? 1 : 0;
						if (!layers[idx].ContainsKey(l.layerNo))
						{
							layers[idx][l.layerNo] = new Dictionary<int, EConstructionLayer>();
						}

						layers[idx][l.layerNo][l.posInLayer] = l;
					}
				}

				// Greatest total layer width in each group, passed to Extend as the extension
				// size.
				double maxWidthX = 0;
				foreach (int layerNo in layers[0].Keys)
				{
					maxWidthX = Math.Max(maxWidthX, drawConstruction.GetLayerWidth(layerNo));
				}

				double maxWidthY = 0;
				foreach (int layerNo in layers[1].Keys)
				{
					maxWidthY = Math.Max(maxWidthY, drawConstruction.GetLayerWidth(layerNo));
				}

				// Among the widest layers, the one whose narrowest part is widest wins, and the
				// offset is the centre of that part: the widths of the parts before it plus half
				// its own. Example: part widths 500, 80, 500 give part 2 and an offset of 500 + 40
				// = 540. Parts 1000000 wide or more never count as narrowest; without symmetry
				// both offsets stay 0.
				if (symmetric)
				{
					int oIndexX = -1;
					double maxThicknessX = 0;
					foreach (int layerNo in layers[0].Keys)
					{
						if (drawConstruction.GetLayerWidth(layerNo) == maxWidthX)
						{
							var posLayers = layers[0][layerNo];
							var minThickness = 1000000d;
							foreach (int posInLayer in posLayers.Keys)
							{
								if (posLayers[posInLayer].width < minThickness)
								{
									minThickness = posLayers[posInLayer].width;
									oIndexX = posInLayer;
								}
							}

							if (minThickness > maxThicknessX)
							{
								maxThicknessX = minThickness;
								offsetX = 0;
								foreach (int posInLayer in posLayers.Keys)
								{
									if (posInLayer < oIndexX) offsetX += posLayers[posInLayer].width;
								}
							}
						}
					}


					int oIndexY = -1;
					double maxThicknessY = 0;
					foreach (int layerNo in layers[1].Keys)
					{
						if (drawConstruction.GetLayerWidth(layerNo) == maxWidthY)
						{
							var posLayers = layers[1][layerNo];
							var minThickness = 1000000d;
							foreach (int posInLayer in posLayers.Keys)
							{
								if (posLayers[posInLayer].width < minThickness)
								{
									minThickness = posLayers[posInLayer].width;
									oIndexY = posInLayer;
								}
							}

							if (minThickness > maxThicknessY)
							{
								maxThicknessY = minThickness;
								offsetY = 0;
								foreach (int posInLayer in posLayers.Keys)
								{
									if (posInLayer < oIndexY) offsetY += posLayers[posInLayer].width;
								}
							}
						}
					}

					offsetX += maxThicknessX / 2d;
					offsetY += maxThicknessY / 2d;
				}

				// Extend starts from the original construction, so the simplified construction
				// made above is replaced and then simplified again.
				drawConstruction = eConstr.Extend(maxWidthX, maxWidthY, offsetX, offsetY);
				drawConstruction = EConstruction.GetSimpleEConstruction(drawConstruction);
			}
			else
			{
				drawConstruction.layerList = layerList;
			}

			drawConstruction.SimplifyLayerList();
			eConstrDraw.eConstr = drawConstruction;
		}

		/// <summary>
		/// Builds the display construction and the six cuboid faces, each a list of rectangles in
		/// fractions 0..1 of that face. AdjustPanel runs first so EnlargeThinLayers has a current
		/// layerRect, and again once the extents are set, because the 3D scale depends on them.
		/// </summary>
		private void InitializeGraphics_eConstr()
		{
			CreateEConstructionDrawFromSymmetry(_eConstr, eConstrDraw, drawingParameters.DrawingStyle, showSymmetric);
			AdjustPanel();

			if (enlargeThinLayers) EnlargeThinLayers();

			if (eConstrDraw.eConstr == null) return;

			if (cuboid == null)
			{
				cuboid = new Cuboid(drawingParameters);
			}

			cuboid.paintFaceXYposZ.lstRectangles.Clear();
			cuboid.paintFaceXYnegZ.lstRectangles.Clear();

			cuboid.paintFaceYZposX.lstRectangles.Clear();
			cuboid.paintFaceYZnegX.lstRectangles.Clear();

			cuboid.paintFaceZXposY.lstRectangles.Clear();
			cuboid.paintFaceZXnegY.lstRectangles.Clear();

			cuboid.center.X = cuboid.center.Y = cuboid.center.Z = 0.0f;

			// Extents come from _eConstr, not the display copy. A total width or height of 0
			// becomes 1000, so the proportional branch needs only a positive thickness. Example:
			// thickness 300 with width and height 1000 gives extents 1, 3.33 and 3.33. Without
			// proportions the fixed ratios are 1:3:3 for border constructions and 1:2:2 otherwise.
			double width = _eConstr.GetTotalWidth(false);
			if (width == 0) width = 1000;
			double height = _eConstr.GetTotalWidth(true);
			if (height == 0) height = 1000;
			double thickness = _eConstr.GetTotalThickness();

			if (draw3dProportional && (width > 0 || height > 0) && thickness > 0)
			{
				cuboid.xExtent = 1;
				cuboid.yExtent = width != 0 ? cuboid.xExtent * width / thickness : 0;
				cuboid.zExtent = height != 0 ? cuboid.xExtent * height / thickness : 0;
				if (cuboid.yExtent == 0)
				{
					cuboid.yExtent = cuboid.zExtent;
				}
				else if (cuboid.zExtent == 0)
				{
					cuboid.zExtent = cuboid.yExtent;
				}
			}
			else
			{
				if (_eConstr.isBorderConstruction)
				{
					cuboid.xExtent = 1;
					cuboid.yExtent = 3;
					cuboid.zExtent = 3;
				}
				else
				{
					cuboid.xExtent = 1;
					cuboid.yExtent = 2;
					cuboid.zExtent = 2;
				}
			}
			AdjustPanel();

			// Total thickness of the display construction: part 1 of each layer number, or else
			// its first part with a positive thickness. It becomes 1 if nothing is positive, so
			// the divisions below stay defined.
			double thicknessTotal = 0.0;
			foreach(int layerNo in eConstrDraw.layerDict.Keys)
			{
				var layers = eConstrDraw.layerDict[layerNo];
				if(layers.ContainsKey(1))
				{
					thicknessTotal += layers[1].thickness;
				}
				else
				{
					foreach (var layer in layers.Values)
					{
						if(layer.thickness > 0)
						{
							thicknessTotal += layer.thickness;
							break;
						}
					}
				}
			}

			if (thicknessTotal <= 0)
			{
				thicknessTotal = 1;
			}
			// Running offsets, as fractions, of the next rectangle on each face; each face has its
			// own pair because the faces tile parts differently.
			double xPos1a = 0;
			double yPos1 = 0;
			double xPos1 = 0;
			double xPos1b = 0;

			double xPos2 = 0;
			double xPos3 = 0;
			double yPos4 = 0;
			double yPos4a = 0;
			double xPos4 = 0;
			double xPos5 = 0;
			double yPos5 = 0;
			double yPos6a = 0;

			// Number of the latest strongly ventilated air layer seen so far; parts of layers
			// numbered above it are drawn pale. The air layer itself is not pale, because the
			// number is updated after the check.
			int maxAirVentilationLayerNo = 0;

			foreach (int layerNo in eConstrDraw.layerDict.Keys)
			{
				_markLayer = true;
				double totalWidthOfLayer = eConstrDraw.eConstr.GetLayerWidth(layerNo);
				if (totalWidthOfLayer <= 0) totalWidthOfLayer = 1;

				foreach (EConstructionLayer l in eConstrDraw.layerDict[layerNo].Values)
				{
					Color color = Color.White;
					bool pale = false;

					EMaterial material = l.material;
					if (material != null)
					{
						color = DBTools.GetColorFromId(material.colorId);
						if (maxAirVentilationLayerNo > 0 && l.layerNo > maxAirVentilationLayerNo)
						{
							pale = true;
						}
						if (material.isAirLayer && material.ventilation == AirLayerVentilation.Strong) maxAirVentilationLayerNo = l.layerNo;
					}

					// Share of the total thickness, and the share of the layer's total width along
					// the direction its parts run: orthogonal parts split the length, the others
					// split the height. A part with width 0 keeps the full 1.
					double df_i_width = l.thickness / thicknessTotal;
					double df_i_height = 1.0;
					double df_i_length = 1.0;
					if (l.width > 0)
					{
						if (l.isOrthogonal)
						{
							df_i_length = l.width / totalWidthOfLayer;
						}
						else
						{
							df_i_height = l.width / totalWidthOfLayer;
						}
					}

					#region PaintFaceYZnegX
					// The face at negative x shows layer 1 only: non-orthogonal parts stack
					// downward, orthogonal parts sit side by side.
					if (layerNo == 1)
					{
						var lRect = new LayerRectangle();
						lRect.drawingInfo.left = xPos1b;
						lRect.drawingInfo.top = xPos1a;
						lRect.drawingInfo.width = df_i_length;
						lRect.drawingInfo.height = df_i_height;
						lRect.Color = color;

						lRect.drawingInfo.pale = pale;
						lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
						cuboid.paintFaceYZnegX.lstRectangles.Add(lRect);

						if (!l.isOrthogonal)
							xPos1a += df_i_height;
						else
							xPos1b += df_i_length;
					}
					#endregion

					#region PaintFaceYZposX
					// The face at positive x shows the layer whose number equals the count of
					// layer numbers, the last one when numbers run 1..n, tiled the same way.
					if (layerNo == eConstrDraw.layerDict.Count)
					{
						var lRect = new LayerRectangle(yPos1, xPos1, df_i_length, df_i_height, color);
						lRect.drawingInfo.pale = pale;
						lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
                        cuboid.paintFaceYZposX.lstRectangles.Add(lRect);

						if (!l.isOrthogonal)
						{
							xPos1 += df_i_height;
						}
						else
						{
							yPos1 += df_i_length;
						}
					}
					#endregion

					#region PaintFaceZXnegY, PaintFaceXYnegZ

					// Faces at negative y and negative z. A non-frame layer is one full strip on
					// each. Orthogonal frame parts appear once, as part 1, on the y face and stack
					// on the z face; non-orthogonal frame parts stack on the y face and appear
					// once on the z face. A column is complete when its stacked fractions reach 1,
					// rounded to 8 places so that a floating-point sum just under 1 still closes
					// it.
					if (!l.isFrameLayer)
					{
						var lRect = new LayerRectangle(xPos2, yPos4a, df_i_width, 1.0, color);
						lRect.drawingInfo.pale = pale;
						lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
						cuboid.paintFaceZXnegY.lstRectangles.Add(lRect);
						xPos2 += df_i_width;

						lRect = new LayerRectangle(xPos5, yPos6a, df_i_width, 1, color);
						lRect.drawingInfo.pale = pale;
						lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
						cuboid.paintFaceXYnegZ.lstRectangles.Add(lRect);
						xPos5 += df_i_width;
					}
					else if (l.isOrthogonal)
					{
						if (l.posInLayer == 1)
						{
							var lRect = new LayerRectangle(xPos2, yPos4a, df_i_width, 1.0, color);
							lRect.drawingInfo.pale = pale;
							lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
							cuboid.paintFaceZXnegY.lstRectangles.Add(lRect);
							xPos2 += df_i_width;
						}
						{
							var lRect = new LayerRectangle(xPos5, yPos6a, df_i_width, df_i_length, color);
							lRect.drawingInfo.pale = pale;
							lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
							cuboid.paintFaceXYnegZ.lstRectangles.Add(lRect);
							yPos6a += df_i_length;
							if (Math.Round(yPos6a, 8) >= 1.0)
							{
								yPos6a = 0.0;
								xPos5 += df_i_width;
							}
						}
					}
					else
					{
						var lRect = new LayerRectangle(xPos2, yPos4a, df_i_width, df_i_height, color);
						lRect.drawingInfo.pale = pale;
						lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
						cuboid.paintFaceZXnegY.lstRectangles.Add(lRect);
						yPos4a += df_i_height;
						if (Math.Round(yPos4a, 8) >= 1.0)
						{
							yPos4a = 0.0;
							xPos2 += df_i_width;
						}

						if (l.posInLayer == 1)
						{
							lRect = new LayerRectangle(xPos5, yPos6a, df_i_width, 1, color);
							lRect.drawingInfo.pale = pale;
							lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
                            cuboid.paintFaceXYnegZ.lstRectangles.Add(lRect);
							xPos5 += df_i_width;
						}
					}

					#endregion;

					#region PaintFaceZXposY, PaintFaceXYposZ

					// Faces at positive y and positive z follow the same logic, but the single
					// frame part shown is the last one, posInLayer equal to the part count,
					// instead of part 1.
					if (!l.isFrameLayer)
					{
						var lRect = new LayerRectangle(xPos3, yPos4, df_i_width, 1, color);
						lRect.drawingInfo.pale = pale;
						lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
						cuboid.paintFaceZXposY.lstRectangles.Add(lRect);
						xPos3 += df_i_width;

						lRect = new LayerRectangle(xPos4, yPos5, df_i_width, 1, color);
						lRect.drawingInfo.pale = pale;
						lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
                        cuboid.paintFaceXYposZ.lstRectangles.Add(lRect);
						xPos4 += df_i_width;
					}
					else if (l.isOrthogonal)
					{
						if (l.posInLayer == eConstrDraw.layerDict[layerNo].Count)
						{
							var lRect = new LayerRectangle(xPos3, yPos4, df_i_width, 1, color);
							lRect.drawingInfo.pale = pale;
							lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
							cuboid.paintFaceZXposY.lstRectangles.Add(lRect);
							xPos3 += df_i_width;
						}
						{
							var lRect = new LayerRectangle(xPos4, yPos5, df_i_width, df_i_length, color);
							lRect.drawingInfo.pale = pale;
							lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
                            cuboid.paintFaceXYposZ.lstRectangles.Add(lRect);
							yPos5 += df_i_length;
							if (Math.Round(yPos5, 8) >= 1.0)
							{
								yPos5 = 0.0;
								xPos4 += df_i_width;
							}
						}
					}
					else
					{
						var lRect = new LayerRectangle(xPos3, yPos4, df_i_width, df_i_height, color);
						lRect.drawingInfo.pale = pale;
						lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
						cuboid.paintFaceZXposY.lstRectangles.Add(lRect);
						yPos4 += df_i_height;
						if (Math.Round(yPos4, 8) >= 1.0)
						{
							yPos4 = 0.0;
							xPos3 += df_i_width;
						}

						if (l.posInLayer == eConstrDraw.layerDict[layerNo].Count)
						{
							lRect = new LayerRectangle(xPos4, yPos5, df_i_width, 1, color);
							lRect.drawingInfo.pale = pale;
							lRect.SetOriginalLayer(l.Tag as EConstructionLayer);
                            cuboid.paintFaceXYposZ.lstRectangles.Add(lRect);
							xPos4 += df_i_width;
						}
					}
					#endregion;
				}
			}

			cuboid.paintFaceXYnegZ = cuboid.paintFaceXYnegZ.MirrorXY();
			cuboid.paintFaceZXposY = cuboid.paintFaceZXposY.MirrorX();
			// Axes settings are copied here, so changes to showAxes or axesRelativeLength reach
			// the cuboid only on the next rebuild.
			cuboid.axes = _showAxes;
			cuboid.axesRelativeLength = axesRelativeLength;
		}

		/// <summary>
		/// Reset to false by every InitializeGraphics, so ResetGefachCaptionInfo rebuilds the
		/// caption dictionary once per rebuild and not on every layout.
		/// </summary>
		private bool gefachCaptionInfoNeedsNoRefresh;
		private bool gefachbemaßung;

		/// <summary>
		/// Order matters: the display construction must exist before layerList is taken from it,
		/// AdjustPanel needs layerList for the layer view, and InitCoordinates2D needs both new
		/// rectangle lists and layerRect, so it runs again last although AdjustPanel already calls
		/// it. Without a construction it only repaints.
		/// </summary>
		public void InitializeGraphics()
		{
			if (_eConstr != null)
			{

				InitializeGraphics_eConstr();
				gefachCaptionInfoNeedsNoRefresh = false;

				// layerNo falls back to 0 here if the current number is missing from the display
				// construction.
				layerList = eConstrDraw.eConstr.GetLayer(layerNo);
				AdjustPanel();

				layerVda.lstRectangles = CreateRectListFromLayer(layerList);
				constructionLayersVda.lstRectangles = CreateRectListFromConstructionsLayers();

				InitCoordinates2D();
			}
			Invalidate();
		}


		/// <summary>
		/// Rectangles for the construction view, in layerDict order. Layers advance along x by the
		/// thickness of part 1; later parts of the same layer start at the same x, because the
		/// start is moved back by a part's thickness before it is placed and forward again
		/// afterwards. Example: layer 1 with two parts 100 thick and layer 2 50 thick give x values
		/// 0, 0 and 100/150.
		/// </summary>
		private List<LayerRectangle> CreateRectListFromConstructionsLayers()
		{
			var orderedLayers = new EList<EConstructionLayer>();
			foreach (int layerNo in eConstrDraw.layerDict.Keys)
				foreach (EConstructionLayer l in eConstrDraw.layerDict[layerNo].Values)
				{
					orderedLayers.Add(l);
					if (drawingStyle != DrawingStyle.Draw3D)
						Debug.Assert(l.Tag != null, "Stop B: Layer hat keinen Tag");
				}

			var lstRect = new List<LayerRectangle>();

			double thicknessTotal = 0.0;

			var widthsOfLayers = new double[orderedLayers.Count];
			double startPosX = 0.0;
			var xStartPositions = new double[orderedLayers.Count];
			for (int i = 0; i < widthsOfLayers.Length; i++)
			{
				widthsOfLayers[i] = 0.0;
				xStartPositions[i] = 0.0;
			}

			// Per layer number, the total thickness counts part 1 only while the widths sum all
			// parts; the arrays are indexed by layerNo - 1. A width total of 0 becomes 1 so the
			// division below is defined.
			for (int i = 0; i < orderedLayers.Count; i++)
			{
				if (orderedLayers[i].posInLayer == 1)
					thicknessTotal += orderedLayers[i].thickness;
				widthsOfLayers[orderedLayers[i].layerNo - 1] += orderedLayers[i].width;
			}
			for (int i = 0; i < widthsOfLayers.Length; i++)
			{
				if (widthsOfLayers[i] <= 0.0)
					widthsOfLayers[i] = 1.0;
			}

			int maxAirVentilationLayerNo = 0;

			for (int i = 0; i < orderedLayers.Count; i++)
			{
				if (orderedLayers[i].posInLayer > 1)
					startPosX -= orderedLayers[i].thickness;

				double x, width, y, height;

				x = startPosX / thicknessTotal;

				width = orderedLayers[i].thickness / thicknessTotal;

				// Parts are stacked by width only in the cut plane where they run across the view,
				// XZ for non-orthogonal and XY for orthogonal parts, and only when they have a
				// width; otherwise each fills the full height.
				if ((draw2DConstructionPlain == Plains.XZ && !orderedLayers[i].isOrthogonal ||
					 draw2DConstructionPlain == Plains.XY && orderedLayers[i].isOrthogonal) && orderedLayers[i].width > 0.0)
				{
					y = xStartPositions[orderedLayers[i].layerNo - 1] / widthsOfLayers[orderedLayers[i].layerNo - 1];
					height = orderedLayers[i].width / widthsOfLayers[orderedLayers[i].layerNo - 1];
				}
				else
				{
					y = 0.0;
					height = 1.0;
				}

				Color color = Color.White;
				Hatches hatch = Hatches.None;
				bool pale = false;

				EMaterial material = orderedLayers[i].material;
				if (material != null)
				{
					color = DBTools.GetColorFromId(material.colorId);
					if (maxAirVentilationLayerNo > 0 && orderedLayers[i].layerNo > maxAirVentilationLayerNo)
					{
						pale = true;
					}
					hatch = (Hatches)material.hatchId;
					// Wood hatching on frame layers in that same plane switches to the transverse
					// pattern.
					if (hatch == Hatches.Wood
						&& ((draw2DConstructionPlain == Plains.XZ && !orderedLayers[i].isOrthogonal
							|| draw2DConstructionPlain == Plains.XY && orderedLayers[i].isOrthogonal)))
					{
						if (orderedLayers[i].isFrameLayer)
						{
							hatch = Hatches.WoodTransverse;
						}
					}
					if (material.isAirLayer && material.ventilation == AirLayerVentilation.Strong) maxAirVentilationLayerNo = orderedLayers[i].layerNo;
				}

				LayerRectangle lRect = new LayerRectangle(x, y, width, height, color)
				{
					drawingInfo =
					{
						hatch = hatch,
						pale = pale
					}
				};
				EConstructionLayer layer = orderedLayers[i].Tag as EConstructionLayer;
				lRect.SetOriginalLayer(layer);
				lRect.layerInfo.SetLayer(orderedLayers[i]);
				// isOrthogonal is cleared on every rectangle's layer info after SetLayer copied
				// the part's values; ResetGefachCaptionInfo reads the orientation from
				// originalLayerInfo for this reason.
				lRect.layerInfo.isOrthogonal = false;
				lstRect.Add(lRect);

				// yStart_mm and yEnd_mm hold the part's running position along its layer in width
				// units; ResetGefachCaptionInfo joins the starts into caption keys.
				lRect.layerInfo.yStart_mm = xStartPositions[orderedLayers[i].layerNo - 1];
				xStartPositions[orderedLayers[i].layerNo - 1] += orderedLayers[i].width;
				lRect.layerInfo.yEnd_mm = xStartPositions[orderedLayers[i].layerNo - 1];

				startPosX += orderedLayers[i].thickness;
			}
			return lstRect;
		}

		/// <summary>
		/// Rectangles for the layer view. A single part fills the whole area as part 1. Otherwise
		/// parts are placed by posInLayer, side by side for orthogonal parts and top to bottom for
		/// the others, each sized by its share of the layer's total width. Example: widths 200, 600
		/// and 200 give starts 0, 0.2 and 0.8.
		/// </summary>
		private static List<LayerRectangle> CreateRectListFromLayer(EList<EConstructionLayer> layerList)
		{
			EConstructionLayer[] orderedLayers = new EConstructionLayer[layerList.Count];

			var lstRect = new List<LayerRectangle>();

			if (layerList.Count == 1)
			{
				Color color = Color.White;
				Hatches hatch = Hatches.None;

				if (layerList[0].material != null)
				{
					color = DBTools.GetColorFromId(layerList[0].material.colorId);
					hatch = (Hatches)layerList[0].material.hatchId;
				}
				LayerRectangle lRect = new LayerRectangle(0.0, 0.0, 1.0, 1.0, color)
				{
					drawingInfo = { hatch = hatch }
				};
				lRect.SetOriginalLayer(layerList[0].Tag as EConstructionLayer);
				lRect.layerInfo.layerNo = layerList[0].layerNo;
				lRect.layerInfo.posInLayer = 1;
				lstRect.Add(lRect);
			}
			else
			{
				double totalLayerWidth = 0.0;
				for (int i = 0; i < layerList.Count; i++)
				{
					// Each part goes into the slot for its posInLayer, so positions have to run
					// 1..n without gaps or repeats.
					orderedLayers[layerList[i].posInLayer - 1] = layerList[i];
					totalLayerWidth += orderedLayers[i].width;
				}

				double layerStart = 0.0;
				int maxAirVentilationLayerNo = 0;

				for (int i = 0; i < layerList.Count; i++)
				{
					double x;
					double y;
					double width;
					double height;
					if (orderedLayers[i].isOrthogonal)
					{
						x = layerStart / totalLayerWidth;
						y = 0.0;
						width = orderedLayers[i].width / totalLayerWidth;
						height = 1;
					}
					else
					{
						x = 0.0;
						y = layerStart / totalLayerWidth;
						width = 1;
						height = orderedLayers[i].width / totalLayerWidth;
					}

					Color color = Color.White;
					Hatches hatch = Hatches.None;
					bool pale = false;

					EMaterial material = orderedLayers[i].material;
					if (material != null)
					{
						color = DBTools.GetColorFromId(material.colorId);
						if (maxAirVentilationLayerNo > 0 && orderedLayers[i].layerNo > maxAirVentilationLayerNo)
						{
							pale = true;
						}
						hatch = (Hatches)material.hatchId;
						if (material.isAirLayer && material.ventilation == AirLayerVentilation.Strong) maxAirVentilationLayerNo = orderedLayers[i].layerNo;
					}

					LayerRectangle lRect = new LayerRectangle(x, y, width, height, color)
					{
						drawingInfo =
						{
							hatch = hatch,
							pale = pale
						}
					};
					EConstructionLayer layer = orderedLayers[i].Tag as EConstructionLayer;
					lRect.SetOriginalLayer(layer);
					lRect.layerInfo.layerNo = orderedLayers[i].layerNo;
					lRect.layerInfo.posInLayer = orderedLayers[i].posInLayer;
					lRect.layerInfo.isOrthogonal = orderedLayers[i].isOrthogonal;
					lstRect.Add(lRect);
					layerStart += orderedLayers[i].width;
				}
			}

			return lstRect;
		}

		/// <summary>
		/// drawingParameters has to exist before drawingStyle is set, since the setter stores the
		/// style there and creates the drawing areas. Double buffering with user painting avoids
		/// flicker, as all painting happens in OnPaint. The angles set the default 3D view; TabStop
		/// is off, but presses still call Focus.
		/// </summary>
		public EPanel(EPanelPrintMode printMode = EPanelPrintMode.DISPLAY)
		{
			ePanelPrintMode = printMode;
			drawingParameters = new EConstructionDrawingParameters(this);
			DoubleBuffered = true;
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			UpdateStyles();

			drawingStyle = DrawingStyle.Draw3D;
			drawingParameters.alpha = 30.0;
			drawingParameters.gamma = 60.0;
			drawingParameters.alphaEuler = 0.0f;
			drawingParameters.betaEuler = -0.3f;
			drawingParameters.gammaEuler = -0.3f;
			_markLayersWithMouse = true;

			TabStop = false;

			InitDefaultValues();

			MouseDown += EPanel_MouseDown;
			MouseUp += EPanel_MouseUp;
			MouseEnter += EPanel_MouseEnter;
			MouseLeave += EPanel_MouseLeave;
		}

		private void InitDefaultValues()
		{
			draw3DBorders = true;
			drawToScale = true;
			omitThinCaptions = true;
		}

		/// <summary>
		/// Sends the release to the handler of the current style; a 3D release is handled by the
		/// handler attached on each 3D press.
		/// </summary>
		private void EPanel_MouseUp(object sender, MouseEventArgs e)
		{
			switch (drawingParameters.DrawingStyle)
			{
				case DrawingStyle.Draw2DConstruction:
					EPanel_MouseUp_Draw2DConstruction(sender, e);
					break;
				case DrawingStyle.Draw2DLayer:
					EPanel_MouseUp_Draw2DLayer(sender, e);
					break;
				case DrawingStyle.Draw3D:
				case DrawingStyle.None:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// None ignores the press and any unknown style throws.
		/// </summary>
		private void EPanel_MouseDown(object sender, MouseEventArgs e)
		{
			switch (drawingParameters.DrawingStyle)
			{
				case DrawingStyle.Draw2DConstruction:
					EPanel_MouseDown_Draw2DConstruction(sender, e);
					break;
				case DrawingStyle.Draw2DLayer:
					EPanel_MouseDown_Draw2DLayer(sender, e);
					break;
				case DrawingStyle.Draw3D:
					EPanel_MouseDown_Draw3D(sender, e);
					break;
				case DrawingStyle.None:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// In 3D, entering the panel focuses it and swaps this handler for the wheel and leave
		/// handlers, so zooming works only while the pointer is inside; leaving swaps them back.
		/// </summary>
		private void EPanel_MouseEnter(object sender, EventArgs e)
		{
			if (drawingParameters.DrawingStyle == DrawingStyle.Draw3D)
			{
				Focus();
				MouseEnter -= EPanel_MouseEnter;
				MouseWheel += EPanel_MouseWheel;
				MouseLeave += EPanel_MouseLeave;
			}
		}
		private void EPanel_MouseLeave(object sender, EventArgs e)
		{
			if (drawingParameters.DrawingStyle == DrawingStyle.Draw3D)
			{
				MouseEnter += EPanel_MouseEnter;
				MouseWheel -= EPanel_MouseWheel;
				MouseLeave -= EPanel_MouseLeave;
			}
		}

		/// <summary>
		/// Each wheel step zooms x and y by 5 percent; three steps up multiply the scale by 1.05
		/// cubed, about 1.158.
		/// </summary>
		private void EPanel_MouseWheel(object sender, MouseEventArgs e)
		{
			if (e.Delta > 0)
			{
				drawingParameters.scaleXUser *= 1.05;
				drawingParameters.scaleYUser *= 1.05;
			}
			else if (e.Delta < 0)
			{
				drawingParameters.scaleXUser /= 1.05;
				drawingParameters.scaleYUser /= 1.05;
			}
			Invalidate();
		}

		/// <summary>
		/// Detaches the move handler and itself; both are attached by the 3D press.
		/// </summary>
		private void EPanel_MouseUp_Draw3D(object sender, MouseEventArgs e)
		{
			MouseMove -= EPanel_MouseMove_Draw3D;
			MouseUp -= EPanel_MouseUp_Draw3D;
		}

		/// <summary>
		/// Pans by the pixel delta while the move button is held. While the rotate button is held
		/// it turns by fixed steps that use only the sign of the delta, so speed does not depend on
		/// how far the mouse moves per event. deltaU and deltaW are equal and opposite, so
		/// alphaEuler gets their sum, 0, and gammaEuler twice the step; vertical movement changes
		/// betaEuler by 0.1 scaled by cos(alphaEuler) minus deltaW times sin(alphaEuler).
		/// </summary>
		private void EPanel_MouseMove_Draw3D(object sender, MouseEventArgs e)
		{
			if (e.Button == moveButton)
			{
				if (e.X != mouseX) drawingParameters.centerX += e.X - mouseX;
				if (e.Y != mouseY) drawingParameters.centerY += e.Y - mouseY;
			}

			if (e.Button == rotateButton)
			{
				float deltaU = 0.0f;
				float deltaV = 0.0f;
				float deltaW = 0.0f;

				if (e.X != mouseX)
				{
					deltaU = -0.05f * Math.Sign(e.X - mouseX);
					deltaW = 0.05f * Math.Sign(e.X - mouseX);
				}
				if (e.Y != mouseY)
				{
					deltaV = -0.1f * Math.Sign(e.Y - mouseY);
				}
				//  adjust for Windows versions before XP
				if (Environment.OSVersion.Version.Major < 5 || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor < 1))
				{
					deltaU /= 1.5f;
					deltaV /= 1.5f;
					deltaW /= 1.5f;
				}

				var cosU = (float)Math.Sin(drawingParameters.alphaEuler);
				var cosV = (float)Math.Cos(drawingParameters.alphaEuler);
				float cu = deltaV * (cosV - deltaW * cosU);
				drawingParameters.betaEuler += cu;
				drawingParameters.alphaEuler += deltaU + deltaW;
				drawingParameters.gammaEuler += deltaU - deltaW;
			}
			// Stored after every move so the next event measures its own delta.
			mouseX = e.X;
			mouseY = e.Y;

			Invalidate();
		}

		/// <summary>
		/// Handlers are attached on each press and removed by the release handler.
		/// </summary>
		private void EPanel_MouseDown_Draw3D(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				Focus();
			}
			mouseX = e.X;
			mouseY = e.Y;
			MouseMove += EPanel_MouseMove_Draw3D;
			MouseUp += EPanel_MouseUp_Draw3D;
		}

		/// <summary>
		/// Layer sizes in pixels change with the panel, so with enlargeThinLayers the whole
		/// graphics are rebuilt.
		/// </summary>
		protected override void OnResize(EventArgs eventargs)
		{
			base.OnResize(eventargs);
			AdjustPanel();
			if (enlargeThinLayers) InitializeGraphics();
		}

		protected override void OnPaint(PaintEventArgs ea)
		{
			base.OnPaint(ea);
			DrawConstruction(ea.Graphics);
		}

		private void DrawConstruction(Graphics gr)
		{
			if (drawingStyle == DrawingStyle.Draw2DConstruction)
			{
				Draw2DConstruction(gr);
			}
			else if (drawingStyle == DrawingStyle.Draw2DLayer)
			{
				Draw2DLayer(gr);
			}
			else if (drawingStyle == DrawingStyle.Draw3D)
			{
				Draw3D(gr);
			}
			else if (drawingStyle == DrawingStyle.None)
			{
			}
		}

		/// <summary>
		/// Records the current drawing into an enhanced metafile in memory, with the screen DC as
		/// reference. gr2 is disposed before the stream is rewound so that the recording is
		/// complete; the returned Metafile reads from the same MemoryStream.
		/// </summary>
		public Image GetEMF(System.Drawing.Imaging.EmfType emfType)
		{
			var ms = new System.IO.MemoryStream();
			var gr = Graphics.FromHwnd(IntPtr.Zero);
			IntPtr hdc = gr.GetHdc();
			var mf = new System.Drawing.Imaging.Metafile(ms, hdc, emfType);
			var gr2 = Graphics.FromImage(mf);
			DrawConstruction(gr2);
			gr2.Dispose();
			gr.ReleaseHdc(hdc);
			gr.Dispose();

			ms.Seek(0, System.IO.SeekOrigin.Begin);
			return new System.Drawing.Imaging.Metafile(ms);
		}

		private void Draw3D(Graphics gr)
		{
			if (cuboid != null)
			{
				cuboid.draw3DBorders = draw3DBorders;
				cuboid.color3DBorders = color3DBorders;
				cuboid.Draw(gr, drawingParameters);
			}
		}

		/// <summary>
		/// The highlighted part comes from the backing fields, not the getters, so painting never
		/// resets layerNo.
		/// </summary>
		private void Draw2DLayer(Graphics gr)
		{
			if (layerVda.lstRectangles.Count > 0)
			{
				if (_markLayer)
				{
					layerVda.Draw2DLayer(gr, layerRect, _layerNo, _posInLayer);
				}
				else
				{
					layerVda.Draw2DLayer(gr, layerRect);
				}
			}

			if (marker.visible)
			{
				DrawMarker(gr);
			}
		}

		/// <summary>
		/// With omitThinCaptions, the layers EnlargeThinLayers pinned are passed on for dashed
		/// labels.
		/// </summary>
		private void Draw2DConstruction(Graphics gr)
		{
			if (constructionLayersVda.lstRectangles.Count > 0)
			{
				List<int> dashedLabelsForLayers = omitThinCaptions ? thinLayerNumbers : new List<int>();

				if (_markLayer)
				{
					constructionLayersVda.Draw2DConstruction(gr, layerRect, _layerNo, _posInLayer, dashedLabelsForLayers);
				}
				else
				{
					constructionLayersVda.Draw2DConstruction(gr, layerRect, dashedLabelsForLayers);
				}
			}

			if (marker.visible)
			{
				DrawMarker(gr);
			}
		}

		private void DrawMarker(Graphics gr)
		{
			using (var p = new Pen(Color.Black, 2))
			{
				gr.DrawLine(p, marker.point1, marker.point2);
			}
		}

		/// <summary>
		/// Lays out the panel for its current size. For 3D it resets the centre, which undoes any
		/// panning, and sets one scale so the cuboid diagonal fits the smaller side: extents 1, 2,
		/// 2 give a diagonal of 3, so a 300 by 200 panel gets 66.7, or 55.6 with axes at 1.2. For
		/// the 2D views it computes layerRect from the panel minus paddings and caption space, then
		/// refreshes coordinates2D.
		/// </summary>
		public void AdjustPanel()
		{
			if (_eConstr == null) { return; }

			if (cuboid != null)
			{
				drawingParameters.centerX = Width / 2;
				drawingParameters.centerY = Height / 2;
				double n = Math.Sqrt(cuboid.xExtent * cuboid.xExtent + cuboid.yExtent * cuboid.yExtent + cuboid.zExtent * cuboid.zExtent);
				if (n == 0) n = 1;
				if (_showAxes) n *= axesRelativeLength;
				drawingParameters.scaleX = drawingParameters.scaleY = Math.Min(Width, Height) / n;
			}

			if (drawingStyle == DrawingStyle.Draw2DConstruction || (drawingStyle == DrawingStyle.Draw2DLayer && layerList != null && layerList.Count > 0))
			{
				int width = Width - (paddingLeft + paddingRight);
				int height = Height - (paddingTop + paddingBottom);

				ResetGefachCaptionInfo();
				width -= CaptionSpaceRight;
				bool calculateVeclocalHeight = false;

				if (drawingStyle == DrawingStyle.Draw2DConstruction)
				{
					// Border constructions keep their thickness-to-width ratio: if the free area
					// is relatively wider, width is cut; otherwise height is derived from width
					// and the rectangle is later centred vertically. Example: thickness 300, total
					// width 1000 and a free area 400 by 300 give 400·1000 > 300·300, so width
					// becomes 0.3·300 = 90.
					if (drawToScale && eConstr.isBorderConstruction)
					{
						double thicknessTotal = eConstr.GetTotalThickness();
						double widthTotal = eConstr.GetTotalWidth(draw2DConstructionPlain == Plains.XY);
						if (widthTotal == 0)
						{
							widthTotal = eConstr.GetTotalWidth(draw2DConstructionPlain != Plains.XY);
						}
						if (widthTotal == 0)
						{
							widthTotal = 1000;
						}
						if (height > 0 && widthTotal > 0 && width * widthTotal > thicknessTotal * height)
						{
							width = (int)((thicknessTotal / widthTotal) * height);
						}
						else
						{
							height = (int)((widthTotal / thicknessTotal) * width);
							calculateVeclocalHeight = true;
						}
					}
					else
					{
						width = (int)(width * scaleX2DConstruction);
						height = (int)(height * (draw2DConstructionPlain == Plains.XY ? scaleY2DConstruction : scaleZ2DConstruction));
					}
				}
				else if (drawingStyle == DrawingStyle.Draw2DLayer)
				{
					// In the layer view, scaleZ2DLayer applies along the part direction for
					// orthogonal parts and scaleY2DLayer otherwise.
					width = (int)(width * (layerList[0].isOrthogonal ? scaleZ2DLayer : scaleY2DLayer));
					height = (int)(height * (layerList[0].isOrthogonal ? scaleY2DLayer : scaleZ2DLayer));
				}

				// Horizontal placement from alignment; the centred values ignore the paddings.
				int posX = paddingLeft;
				if (alignment == ContentAlignment.TopLeft || alignment == ContentAlignment.MiddleLeft || alignment == ContentAlignment.BottomLeft)
				{
					posX = paddingLeft;
				}
				else if (alignment == ContentAlignment.TopCenter || alignment == ContentAlignment.MiddleCenter || alignment == ContentAlignment.BottomCenter)
				{
					posX = (Width - width) / 2;
				}
				else //right
				{
					posX = Width - width - paddingLeft;
				}

				layerRect = new Rectangle(posX, paddingTop, width, height);

				// With captions the rectangle moves down 10 pixels, or is centred vertically when
				// its height was derived from its width; a layer view of non-orthogonal frame
				// parts is narrowed by 40 pixels and moved right by 10.
				if (drawingParameters.showCaptions)
				{
					var isOrthogonal = layerList != null && layerList.Count > 0 && layerList[0].isOrthogonal;
					var isFrameLayer = layerList != null && layerList.Count > 0 && layerList[0].isFrameLayer;
					if (drawingStyle == DrawingStyle.Draw2DConstruction || (drawingStyle == DrawingStyle.Draw2DLayer && isOrthogonal && isFrameLayer))
					{
						int top = (Height - paddingBottom - height) / 2 + 10;
						layerRect = new Rectangle(posX, calculateVeclocalHeight ? top : paddingTop + 10, width, height);
					}
					else if (drawingStyle == DrawingStyle.Draw2DLayer && !isOrthogonal && isFrameLayer)
					{
						width = Width - (paddingLeft + paddingRight) - 40;
						layerRect = new Rectangle(posX + 10, paddingTop, width, height);
					}
				}
			}

			InitCoordinates2D();
		}

		/// <summary>
		/// Builds dictGefachCaptionInfo for the construction view. For each layer number it joins
		/// with ';' the starts of the frame parts whose original orientation matches the plane,
		/// orthogonal for XY and non-orthogonal for XZ. The joined string is the key, so layer
		/// numbers with identical spacing add one entry, the first in enumeration order. It runs
		/// once per InitializeGraphics and reads the rectangle list as it stands at that moment.
		/// </summary>
		private void ResetGefachCaptionInfo()
		{
			// Alle Indexe der Layer, deren Abstände interessant sind, herausfinden
			if (Gefachbemaßung && !gefachCaptionInfoNeedsNoRefresh && drawingStyle == DrawingStyle.Draw2DConstruction)
			{
				constructionLayersVda.dictGefachCaptionInfo.Clear();
				var dictIndexes = new Dictionary<int, string>();
				foreach (LayerRectangle layerRect in constructionLayersVda.lstRectangles)
				{
					if (layerRect.layerInfo.isFrameLayer && (layerRect.originalLayerInfo.isOrthogonal == (draw2DConstructionPlain == Plains.XY)))
					{
						string positions;
						if (dictIndexes.ContainsKey(layerRect.layerInfo.layerNo))
						{
							positions = dictIndexes[layerRect.layerInfo.layerNo] + ';';
						}
						else
						{
							positions = "";
						}
						positions += layerRect.layerInfo.yStart_mm.ToString();
						dictIndexes[layerRect.layerInfo.layerNo] = positions;
					}
				}

				//Doppelte Abstände erkennen (ein Abstand gilt vor und hinter einem Gefach)
				foreach (var indexDetails in dictIndexes)
				{
					if (!constructionLayersVda.dictGefachCaptionInfo.ContainsKey(indexDetails.Value))
					{
						constructionLayersVda.dictGefachCaptionInfo.Add(indexDetails.Value, indexDetails.Key);
					}
				}

				gefachCaptionInfoNeedsNoRefresh = true;
			}
		}

		public bool Gefachbemaßung
		{
			get => gefachbemaßung;
			set => gefachbemaßung = value;
		}

		/// <summary>
		/// Pixels reserved at the right for Gefach captions: the number of entries, capped at
		/// maxGefachbemaßungsanzahl, times the width of one caption; 0 while the feature is off.
		/// </summary>
		private int CaptionSpaceRight
		{
			get
			{
				return Gefachbemaßung
						? Math.Min(constructionLayersVda.dictGefachCaptionInfo.Count, drawingParameters.maxGefachbemaßungsanzahl) * drawingParameters.gefachbemaßungsbreite
						: 0;
			}
		}

		private int _paddingLeft = 0;
		/// <summary>
		/// Zero means unset: the first read stores twice the caption font height, e.g. 32 for a
		/// 16-pixel font, and later font changes leave it alone. Setting 0 brings the default back.
		/// </summary>
		public int paddingLeft
		{
			get
			{
				if (_paddingLeft == 0)
				{
					_paddingLeft = 2 * captionFont.Height;
				}
				return _paddingLeft;
			}
			set
			{
				if (_paddingLeft == value) return;
				_paddingLeft = value;
				Invalidate();
			}
		}

		private int _paddingRight = 0;
		/// <summary>
		/// Same lazy default as paddingLeft.
		/// </summary>
		public int paddingRight
		{
			get
			{
				if (_paddingRight == 0)
				{
					_paddingRight = 2 * captionFont.Height;
				}
				return _paddingRight;
			}
			set
			{
				if (_paddingRight == value) return;
				_paddingRight = value;
				Invalidate();
			}
		}
		private int _paddingTop = 0;
		public int paddingTop
		{
			get
			{
				if (_paddingTop == 0)
				{
					_paddingTop = 2 * captionFont.Height;
				}
				return 2 * captionFont.Height;
			}
			set => _paddingTop = value;
		}
		private int _paddingBottom = 0;
		/// <summary>
		/// Outside DISPLAY mode an unset value is first replaced by three caption heights plus one
		/// and kept. A stored value is returned except in WORD mode, which, like DISPLAY without a
		/// value, uses a height by style: with h 16, the construction view gets 96 with captions
		/// and 24 without, and the layer view 72 for orthogonal parts with captions. The layer-view
		/// branch reads layerList[0], so it needs a non-empty layerList.
		/// </summary>
		public int paddingBottom
		{
			get
			{
				if (_paddingBottom == 0 && ePanelPrintMode != EPanelPrintMode.DISPLAY)
				{
					_paddingBottom = 3 * drawingParameters.captionFont.Height + 1;
				}
				if (_paddingBottom != 0 && ePanelPrintMode != EPanelPrintMode.WORD)
				{
					return _paddingBottom;
				}

				var h = captionFont.Height;

				if (drawingStyle == DrawingStyle.Draw2DConstruction)
				{
					return showCaptions ? 6 * h : (3 * h) / 2;
				}

				var orth = layerList[0].isOrthogonal;
				return showCaptions && orth ? 4 * h + h / 2 : (3 * h) / 2;
			}
			set => _paddingBottom = value;
		}

		/// <summary>
		/// Changes widths and thicknesses of the display construction so that no part of the
		/// current layer and no layer of the construction is drawn narrower than _minPixelSize.
		/// Each pass pins sizes that round to the minimum or below at exactly that many pixels and
		/// scales the rest to fill the remaining pixels, repeating until nothing rounds below. It
		/// stops early when no size is left free or the free sizes average less than the minimum.
		/// </summary>
		private void EnlargeThinLayers()
		{
			if (eConstrDraw.eConstr != null && !layerRect.Size.IsEmpty)
			{
				int layerDimension;
				bool allIsFine;

				// Parts of the current layer, measured against layerRect's width for
				// non-orthogonal and its height for orthogonal parts. Example: 200 pixels and
				// widths 10, 490 and 500 give 2, 98 and 100 pixels; the first is pinned, so widths
				// become 25, about 482.6 and 492.4, and the next pass finds nothing below 5.
				if (layerNo != 0 && eConstrDraw.layerDict[layerNo].Count > 1)
				{
					if (!eConstrDraw.layerDict[layerNo][1].isOrthogonal)
						layerDimension = layerRect.Width;
					else
						layerDimension = layerRect.Height;

					allIsFine = false;

					while (!allIsFine)
					{
						allIsFine = true;
						double totalLayerWidth = 0.0;
						var layerWidths = new Dictionary<int, double>();
						var widthsInPixel = new Dictionary<int, double>();

						foreach (EConstructionLayer l in eConstrDraw.layerDict[layerNo].Values)
						{
							totalLayerWidth += l.width;
							layerWidths[l.posInLayer] = l.width;
						}

						int correctionStep;
						var sum1 = 0.0;
						var sum2 = 0.0;
						correctionStep = 0;
						foreach (int pos in layerWidths.Keys)
						{
							widthsInPixel[pos] = layerDimension * layerWidths[pos] / totalLayerWidth;

							if ((int)Math.Round(widthsInPixel[pos], 0, MidpointRounding.AwayFromZero) < _minPixelSize)
							{
								allIsFine = false;
								widthsInPixel[pos] = -_minPixelSize;
								sum2 += _minPixelSize;
							}
							else if ((int)Math.Round(widthsInPixel[pos], 0, MidpointRounding.AwayFromZero) == _minPixelSize)
							{
								widthsInPixel[pos] = -_minPixelSize;
								sum2 += _minPixelSize;
							}
							else
							{
								sum1 += widthsInPixel[pos];
								correctionStep++;
							}

						}

						if (correctionStep == 0 || sum1 / correctionStep < _minPixelSize)
						{
							break;
						}

						foreach (int pos in layerWidths.Keys)
						{
							double width;
							if (widthsInPixel[pos] < 0)
							{
								width = -totalLayerWidth * widthsInPixel[pos] / layerDimension;
							}
							else
							{
								width = layerWidths[pos] * (layerDimension - sum2) / sum1;
							}
							eConstrDraw.layerDict[layerNo][pos].width = width;
						}
					}
				}

				//"Register"-Schichten
				layerDimension = layerRect.Width;

				// Whole layers across layerRect's width, using the thickness of part 1 of each
				// layer number; every part of a layer gets the new thickness. Layers pinned in the
				// last correction pass are listed in thinLayerNumbers, which is cleared only when
				// a correction pass runs.
				allIsFine = false;

				while (!allIsFine)
				{
					allIsFine = true;
					double totalConstructionThickness = 0.0;
					var layerThicknesses = new Dictionary<int, double>();
					var thicknessesInPixel = new Dictionary<int, double>();
					foreach (EConstructionLayer l in eConstrDraw.eConstr.layerList)
					{
						if (l.posInLayer == 1)
						{
							totalConstructionThickness += l.thickness;
							layerThicknesses[l.layerNo] = l.thickness;
						}
					}

					int correctionStep;
					var sum1 = 0.0;
					var sum2 = 0.0;
					correctionStep = 0;

					foreach (int layerNo in layerThicknesses.Keys)
					{
						thicknessesInPixel[layerNo] = layerDimension * layerThicknesses[layerNo] / totalConstructionThickness;

						if ((int)Math.Round(thicknessesInPixel[layerNo], 0, MidpointRounding.AwayFromZero) < _minPixelSize)
						{
							allIsFine = false;
							thicknessesInPixel[layerNo] = -_minPixelSize;
							sum2 += _minPixelSize;
						}
						else if ((int)Math.Round(thicknessesInPixel[layerNo], 0, MidpointRounding.AwayFromZero) == _minPixelSize)
						{
							thicknessesInPixel[layerNo] = -_minPixelSize;
							sum2 += _minPixelSize;
						}
						else
						{
							sum1 += thicknessesInPixel[layerNo];
							correctionStep++;
						}
					}

					if (correctionStep == 0 || sum1 / correctionStep < _minPixelSize)
					{
						break;
					}

					thinLayerNumbers.Clear();

					foreach (int layerNo in layerThicknesses.Keys)
					{
						double thickness;
						if (thicknessesInPixel[layerNo] < 0)
						{
							thickness = -totalConstructionThickness * thicknessesInPixel[layerNo] / layerDimension;
							thinLayerNumbers.Add(layerNo);
						}
						else
						{
							thickness = layerThicknesses[layerNo] * (layerDimension - sum2) / sum1;
						}

						foreach (var l in eConstrDraw.eConstr.layerList)
						{
							if (l.layerNo == layerNo)
							{
								l.thickness = thickness;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Layer numbers EnlargeThinLayers pinned at the minimum thickness; Draw2DConstruction
		/// passes them on when omitThinCaptions is set.
		/// </summary>
		private readonly List<int> thinLayerNumbers = new List<int>();
		/// <summary>
		/// Draws into another Graphics at the given position and size by resizing the panel for the
		/// moment, with black captions on white and, outside the layer view, the selection cleared
		/// through the gated setters. Setting Width and Height raises the resize events, so layout
		/// runs again both for the print size and when the old size is restored; the caption colour
		/// is restored on drawingParameters directly, without a repaint.
		/// </summary>
		public void Print(Graphics gr, int left, int top, int width, int height)
		{
			var tempColor = drawingParameters.captionColor;
			var tempBkColor = BackColor;

			int tempWidth = Width;
			int tempHeight = Height;
			Width = width;
			Height = height;

			captionColor = Color.Black;
			BackColor = Color.White;
			if (drawingStyle != DrawingStyle.Draw2DLayer) layerNo = posInLayer = 0;
			InitializeGraphics();
			gr.TranslateTransform(left, top);
			DrawConstruction(gr);
			gr.TranslateTransform(-left, -top);
			Width = tempWidth;
			Height = tempHeight;
			drawingParameters.captionColor = tempColor;
			BackColor = tempBkColor;
		}
	}
}
