/*
 * Turns 2D positions into a 1D coordinate measured outward from the centre of a regular polygon,
 * then scatters the values of a wrapped 1D effect back onto those positions. Property, position
 * and size changes run under _lockObj, storing new inputs and clearing the cached mapping.
 * Prepare, under the same lock, rebuilds the mapping, pushes the size and target positions to the
 * wrapped effect, prepares it and holds it until AfterUpdate releases it. RenderPrepared renders
 * the held effect and copies each value to a position that fell inside the polygon.
 */
using System;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
	class FormBasedEffect<TValueType> : PositionDependentEffect<Vector2D, TValueType>
	{
		public FormBasedEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, bool initializeAsPolygonEffect, object objectIdentificator)
			: base(owner, type, id, bufferManager, objectIdentificator)
		{
			_lockObj = new object();
			_origin = new Vector2D(0.5, 0.5);

			// RectangleEffect passes false and sets these fields itself.
			if (initializeAsPolygonEffect)
			{
				_sideCount = GetPropertyValue(PolygonEffect.PropertySideCount);
				_rotation = GetPropertyValue(PolygonEffect.PropertyRotation);

				_fillExterior = GetPropertyValue(PolygonEffect.PropertyFillExterior);
			}
		}

		/// <summary>
		/// Virtual so a subclass can offset the stored angle; PreparePositionlogic reads the angle
		/// through this property.
		/// </summary>
		protected virtual double Rotation
		{
			get { return _rotation; }
			set { _rotation = value; }
		}

		/// <summary>
		/// Order matters: the mapping must be rebuilt before PrepareRatio, which hands its target
		/// positions on only once the mapping is prepared.
		/// </summary>
		public override void Prepare(long time, long length)
		{
			lock (_lockObj)
			{
				if (_effect != null)
				{
					PreparePositionlogic();
					PrepareFillFlag();
					PrepareRatio();

					_effect.Prepare(time, length);

					_preparedEffect = _effect;
					_preparedEffect.AddReference();
				}
			}
		}

		public override void AfterUpdate()
		{
			if (_preparedEffect != null)
			{
				_preparedEffect.Release();
				_preparedEffect = null;
			}

			base.AfterUpdate();
		}

		protected void InvalidatePositionLogic()
		{
			_positionLogicPrepared = false;
			_indices = null;
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			lock (_lockObj)
			{
				if (property.Description.Identifier == PolygonEffect.PropertyNameEffect)
				{
					_effect = (IRenderEffect<double, TValueType>)((RuntimeProperty<RuntimeContentObject>)property).Value;
					SafeRelease(_effect);

					_effectPreparationRequired = true;
				}
				else if (property.Description == PolygonEffect.PropertySideCount)
				{
					_sideCount = (int)property.Value;

					_effectPreparationRequired = true;
					InvalidatePositionLogic();
				}
				else if (property.Description == PolygonEffect.PropertyRotation)
				{
					Rotation = (double)property.Value;

					_effectPreparationRequired = true;
					InvalidatePositionLogic();
				}
				else if (property.Description == RatioAdaptable.PropertyRatio)
				{
					_effectPreparationRequired = true;
					InvalidatePositionLogic();
				}
				else if (property.Description == PolygonEffect.PropertyFillExterior)
				{
					_fillExterior = (bool)property.Value;

					_effectPreparationRequired = true;
					InvalidatePositionLogic();
				}
			}
		}

		protected override void OnPositionsChanged(Vector2D[] positions)
		{
			lock (_lockObj)
			{
				_positions = positions;

				_effectPreparationRequired = true;
				InvalidatePositionLogic();
			}
		}

		protected override void OnSizeChanged(Vector2D newSize)
		{
			lock (_lockObj)
			{
				// Only the width is forwarded as size, so a height change alone leaves
				// _sizePrepared set but can still alter the ratio below.
				var x = newSize.X;

				if (Math.Abs(_lastSize - x) > double.Epsilon)
				{
					_lastSize = newSize.X;
					_sizePrepared = false;
				}

				var newRatio = x/newSize.Y;

				if (Math.Abs(_lastRatio - newRatio) > double.Epsilon)
				{
					_lastRatio = newRatio;
					_effectPreparationRequired = true;
					this.InvalidatePositionLogic();
				}
			}
		}

		/// <summary>
		/// Returns false, writing nothing, when no effect is prepared or the side count is below
		/// three.
		/// </summary>
		protected override bool RenderPrepared(long time, long length, int start, IValueBuffer<TValueType> buffer)
		{
			var preparedEffect = _preparedEffect;
			if (preparedEffect != null && _sideCount >= 3)
			{
				var subBuffer = preparedEffect.Render(time, length, start, buffer.Length);

				if (subBuffer != null)
				{
					var vals = subBuffer.Data;
					var target = buffer.Data;

					Array.Clear(target, 0, target.Length);

					var indexList = _indices;

					unsafe
					{
						fixed (int* indices = &indexList[start])
						{
							for (int i = 0, count = subBuffer.Length; i < count; i++)
							{
								// indices points at indexList[start], whose entries hold either
								// their own position or -1, so index is i for a hit and negative
								// for a miss. With start 10, entry 12 gives 2, while -1 gives -11
								// and is skipped.
								int index = indices[i] - start;

								if ((index >= 0) && (index < target.Length))
								{
									target[index] = vals[i];
								}
							}
						}
					}

					subBuffer.Release();

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Solves o1 + t p1 = o2 + s p2 for t with 2D cross products and returns that point on the
		/// first line.
		/// </summary>
		static Vector2D CalculateLineIntersection(Vector2D o1, Vector2D p1, Vector2D o2, Vector2D p2)
		{
			var res = Vector2D.CrossProduct(o2 - o1, p2);
			var dem = Vector2D.CrossProduct(p1, p2);

			return o1 + (res / dem) * p1;
		}

		private static double CalculateTriangleArea(Vector2D i, Vector2D j, Vector2D k)
		{
			return (i.X - k.X)*(j.Y - k.Y) - (j.X - k.X)*(i.Y - k.Y);
		}
		
		/// <summary>
		/// True when the point lies on the same side of all three edges, which is inside the
		/// triangle. An all non-negative result also counts points lying on an edge.
		/// </summary>
		static bool Sign(Vector2D p, TriangleData t)
		{
			var b0 = CalculateTriangleArea(p, t.P1, t.P2) < 0.0f;
			var b1 = CalculateTriangleArea(p, t.P2, t.P3) < 0.0f;
			var b2 = CalculateTriangleArea(p, t.P3, t.P1) < 0.0f;

			return ((b0 == b1) && (b1 == b2));
		}

		/// <summary>
		/// Even-odd test: casts a ray toward larger X and flips inside for each polygon edge it
		/// crosses.
		/// </summary>
		private static bool IsInPolygon(Vector2D checkPoint, Vector2D[] polygonPoints)
		{
			var inside = false;
			int pointCount = polygonPoints.Length;
			int j = pointCount - 1;

			for (var i = 0; i < pointCount; i++)
			{
				var p1 = polygonPoints[i];
				var p2 = polygonPoints[j];

				if ((p1.Y >= checkPoint.Y) != (p2.Y >= checkPoint.Y) && (checkPoint.X <= (p2.X - p1.X)*(checkPoint.Y - p1.Y)/(p2.Y - p1.Y) + p1.X))
				{
					inside = !inside;
				}
				j = i;
			}
			return inside;
		}

		/// <summary>
		/// Builds a fan of triangles from the centre to consecutive polygon vertices and finds the
		/// triangle holding each position. It stores the position's distance from the centre as a
		/// fraction of the distance to the polygon edge along the same ray, taken modulo 1.
		/// </summary>
		void PreparePositionlogic()
		{
			if (!_positionLogicPrepared)
			{
				_targetPositions = new double[_positions.Length];

				_indices = new int[_positions.Length];

				var ratioParamX = 1.0;
				var ratioParamY = 1.0;

				this.CalculateRatioParameter(_lastRatio, ref ratioParamX, ref ratioParamY);

				// At least three sides are built so the geometry stays valid; RenderPrepared still
				// renders nothing below three.
				var sideCount = Math.Max(3, _sideCount);

				var visibleAngleStep = Math.PI * 2.0 / sideCount;

				var triangles = new TriangleData[sideCount];

				var additionalScaling = 1.0;

				int pointHitCount;

				do
				{
					pointHitCount = 0;

					for (var i = 0; i < _indices.Length; i++)
					{
						_indices[i] = -1;
					}

					for (var i = 0; i < sideCount; i++)
					{
						var angle1 = (visibleAngleStep*(i) + Rotation);
						var angle2 = visibleAngleStep*(i + 1) + Rotation;

						// Vertices lie at radius 0.5 times the scaling, stretched per axis by the
						// ratio parameters.
						var point1 = _origin + new Vector2D(Math.Cos(angle1)*additionalScaling*ratioParamX, Math.Sin(angle1)*additionalScaling*ratioParamY)*0.5;
						var point2 = _origin + new Vector2D(Math.Cos(angle2)*additionalScaling*ratioParamX, Math.Sin(angle2)*additionalScaling*ratioParamY)*0.5;

						var triangle = new TriangleData(point1, point2, _origin);

						triangles[i] = triangle;
					}

					for (var i = 0; i < _positions.Length; i++)
					{
						var currentPoint = _positions[i];

						TriangleData match = null;

						for (var j = 0; j < triangles.Length; j++)
						{
							if (Sign(currentPoint, triangles[j]))
							{
								match = triangles[j];
								break;
							}

							var tempTriangle = new[] { triangles[j].P1, triangles[j].P2, triangles[j].P3 };

							if (IsInPolygon(currentPoint, tempTriangle))
							{
								match = triangles[j];
								break;
							}
						}

						if (match != null)
						{
							var line = match.P1 - match.P2;
							line.Normalize();
							var posRelLine = currentPoint - _origin;

							if (posRelLine.LengthSquared >= float.Epsilon)
							{
								posRelLine.Normalize();

								var intersection = CalculateLineIntersection(match.P1, line, _origin, posRelLine);

								// Dividing by additionalScaling measures against the unscaled
								// polygon: a point 1.5 edge distances out gives 1.5 % 1 = 0.5, so
								// the pattern repeats in rings outside.
								var fixedLength = (intersection - _origin).Length/additionalScaling;
								var contLength = (currentPoint - _origin).Length/fixedLength;

								_targetPositions[i] = contLength % 1;
							}
							else
							{
								// A point at the centre has no direction, so it maps to 0.
								_targetPositions[i] = 0;
							}

							_indices[i] = i;

							pointHitCount++;
						}
						else
						{
							// With fill exterior on, a miss doubles the polygon and restarts the
							// pass. Otherwise the position keeps index -1 and is not rendered.
							if (_fillExterior)
							{
								additionalScaling *= 2;
								break;
							}
						}
					}
				} while (_fillExterior && (pointHitCount < _positions.Length));

				_positionLogicPrepared = true;
			}
		}

		void PrepareRatio()
		{
			if (_effectPreparationRequired && _positionLogicPrepared && (_effect != null))
			{
				_effect.UpdateTargetPositions(_targetPositions);

				_effectPreparationRequired = false;
			}
		}

		/// <summary>
		/// Sends the last width to the wrapped effect once after each width change.
		/// </summary>
		void PrepareFillFlag()
		{
			if (!_sizePrepared && _effect != null)
			{
				_effect.UpdateSize(_lastSize);
				_sizePrepared = true;
			}
		}

		#region Fields

		readonly Vector2D _origin;

		protected readonly object _lockObj;

		protected IRenderEffect<double, TValueType> _effect;

		protected bool _fillExterior;

		/// <summary>
		/// -1 marks a position outside the polygon; any other entry holds its own index.
		/// </summary>
		int[] _indices;

		bool _positionLogicPrepared;

		Vector2D[] _positions;

		double[] _targetPositions;

		protected bool _effectPreparationRequired = true;

		IRenderEffect<double, TValueType> _preparedEffect;

		double _lastRatio;

		double _rotation;

		protected int _sideCount;

		double _lastSize;

		bool _sizePrepared;

		#endregion

		sealed class TriangleData
		{
			public TriangleData(Vector2D p1, Vector2D p2, Vector2D p3)
			{
				P1 = p1;
				P2 = p2;
				P3 = p3;
			}

			public Vector2D P1 { get; set; }

			public Vector2D P2 { get; set; }

			public Vector2D P3 { get; set; }
		}
	}
}
