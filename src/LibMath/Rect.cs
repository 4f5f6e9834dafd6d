namespace LibMath {
    // Rectangle tests; x, y is a rectangle's lower-left corner, w, h its size.
    public static class Rect {
        public static bool RectCollideRect (float x1, float y1, float w1, float h1, float x2, float y2, float w2, float h2) {
            return x1 < x2 + w2 && x2 < x1 + w1 && y1 < y2 + h2 && y2 < y1 + h1;
        }
    }
}
