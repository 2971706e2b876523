/*
 * Converts between Cartesian grid coordinates, isometric coordinates and server coordinates
 * measured in units of mGlobalTileSize. Cartesian to isometric sets iso x to x + y and iso y to (y
 * - x) times the sine of the view angle; the inverse divides that sine back out. Server values are
 * scaled by tileSize / mGlobalTileSize on the way in and back on the way out. The constructor
 * precomputes these factors, so they reflect mGlobalTileSize as it was at construction.
 */
using UnityEngine;

namespace BrataRen.Framework.Maths {
  public class IsoTransform {
    private const float SQRT2 = 1.4142135f; // Just to save repetiton

    public float mGlobalTileSize = 100.0f;
    
    private float mInverseGlobalTileSizeByTileSize;
    private float mInverseGlobalTileSizeByTileSizeByViewAngle;
    private float mTileSize = 1;
    private float mViewAngle = 1;

    public IsoTransform(float tileSize, float viewAngle) {
      this.mTileSize = tileSize;
      // Stores the sine, not the angle: 30 degrees gives 0.5, which halves iso y. An angle of 0
      // gives 0, and the inverse conversions then divide by it.
      this.mViewAngle = Mathf.Sin(viewAngle * Mathf.Deg2Rad);
      // Evaluates as (1 / 100) * tileSize, so a tileSize of 2 gives 0.02.
      this.mInverseGlobalTileSizeByTileSize = 1 / mGlobalTileSize * mTileSize;
      this.mInverseGlobalTileSizeByTileSizeByViewAngle = mInverseGlobalTileSizeByTileSize * mViewAngle;
    }

    public Vector2 cartToIso(Vector2 cartCoords) {
      float isoX = cartCoords.y + cartCoords.x;
      // For example, (1, 0) with a sine of 0.5 gives (1, -0.5).
      float isoY = (cartCoords.y - cartCoords.x) * mViewAngle;
      return new Vector2(isoX, isoY);
    }

    public Vector2 cartToIsoCoords(float xPos, float yPos) {
      return new Vector2(yPos + xPos, (yPos - xPos) * mViewAngle);
    }

    public Vector2 isoToCart(Vector2 isoCoords) {
      // Solves iso x = x + y and iso y / sine = y - x. For example, (1, -0.5) with a sine of 0.5
      // gives y = 0 and x = 1.
      float y = (isoCoords.x + isoCoords.y / mViewAngle) / 2;
      float x = isoCoords.x - y;
      return new Vector2(x, y);
    }

    public Vector2 isoToCartCoords(float xPos, float yPos) {
      float a = (xPos + yPos / mViewAngle) / 2;
      float b = xPos - a;
      return new Vector2(b, a);
    }

    public void isoToCartCoords(float xPos, float yPos, out Vector2 ret) {
      ret.y = (xPos + yPos / mViewAngle) / 2;
      ret.x = xPos - ret.y;
    }

    public Vector2 getCartesianGridCoordinatesAt(Vector2 mouseClick, bool cellLock = true) {
      // Performs the same inversion as isoToCart and then divides by tile size. With cellLock the
      // result is floored to a cell index, so 2.7 becomes 2 and -0.3 becomes -1.
      float mult = mouseClick.x / 2;
      float angledHalfY = mouseClick.y / (2 * mViewAngle);
      float y = mult + angledHalfY;
      float x = mult - angledHalfY;

      if(cellLock) {
        return new Vector2(Mathf.Floor(x / mTileSize), Mathf.Floor(y / mTileSize));
      } else {
        return new Vector2(x / mTileSize, y / mTileSize);
      }
    }

    public Vector2 cartGridToIsoCellCenter(Vector2 cartCoords, float xScale = 1, float yScale = 1) {
      // Adds half a cell, scaled per axis, before multiplying by tile size, so the result is the
      // cell's centre.
      return cartToIso(new Vector2((cartCoords.x + 0.5f * xScale) * mTileSize, (cartCoords.y + 0.5f * yScale) * mTileSize));
    }

    public Vector2 getIsoOffsetFromSize(Vector2 size) {
      // Gives the offset from a footprint's first cell centre to its middle: a 3x3 size gives one
      // tile on each axis, and a 1x1 size gives zero.
      return cartToIso(new Vector2(0.5f *(size.x - 1) * mTileSize, 0.5f * (size.y - 1) * mTileSize));
    }

    public float TileSize {
      get {
        return mTileSize;
      }
    }

    public float GlobalTileSize {
      get {
        return mGlobalTileSize;
      }
    }

    public float ViewAngle {
      get {
        return mViewAngle;
      }
    }

    //result = isoLength(IsoTransform.cartToIso(Vector2.up)) * serverLen
    public float serverToIsoLength(float isodx, float isody, float serverLen) {
      float A = mInverseGlobalTileSizeByTileSize * Mathf.Sqrt(2);
      float n = mInverseGlobalTileSizeByTileSizeByViewAngle * Mathf.Sqrt(2);
      // With isody at 0 this reduces to A / |isodx| * serverLen.
      return ((A * n) / Mathf.Sqrt((n * isodx) * (n * isodx) + (A * isody) * (A * isody))) * serverLen;
    }

    public Vector2 serverToIsoCoords(float x, float y) {
      return cartToIsoCoords(x / mGlobalTileSize * mTileSize, y / mGlobalTileSize * mTileSize);
    }

    public void serverToIsoCoords(float x, float y, out Vector2 ret) {
      // Same result as the Vector2-returning overload, computed from the precomputed factors and
      // written into ret.
      ret.x = (x + y) * mInverseGlobalTileSizeByTileSize;
      ret.y = (y - x) * mInverseGlobalTileSizeByTileSizeByViewAngle;
    }

    public Vector2 scaledCoord(float x, float y) {
      return new Vector2(x / mGlobalTileSize * mTileSize, y / mGlobalTileSize * mTileSize);
    }

    public Vector2 isoToServerCoords(float x, float y) {
      Vector2 ret = isoToCartCoords(x, y);
      ret.x = ret.x / mTileSize * mGlobalTileSize;
      ret.y = ret.y / mTileSize * mGlobalTileSize;
      return ret;
    }

    public void isoToServerCoord(float x, float y, out Vector2 ret) {
      isoToCartCoords(x, y, out ret);
      ret.x = ret.x / mTileSize * mGlobalTileSize;
      ret.y = ret.y / mTileSize * mGlobalTileSize;
    }

    public Matrix4x4 getIsoMatrix() {
      // Scales x by sqrt 2 times the tile ratio, and y by the same factor times the view-angle
      // sine; z is left at 1.
      return Matrix4x4.Scale(new Vector3(1 * (SQRT2 * (mTileSize / mGlobalTileSize)),
          this.mViewAngle * SQRT2 * (mTileSize / mGlobalTileSize), 1));
    }
  }
}
