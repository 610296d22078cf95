namespace I2.SmartEdge {
    /// <summary>
    /// Some effects like glows and 3D look requires to add more vertices for their own shader (they need to interpolate more than 4 vertices),
    /// 
    /// This table tells the proper LAYER to use for each of those effects level.
    /// 
    /// Each vertex belongs to a particular layer (determined by which effects are enabled,
    /// e.g uses the Floor Reflection of the Top Face bevel? then it requires 2 layers, but if only Bottom Long Shadow is enabled, then it only needs one layer).
    ///  
    /// This is important because not all layers need textures, normals and other DOTS interpolation data,
    /// e.g. the SimpleSoftShadow only needs to modify the UV of 12 vertices (2 for the Scale of the texture, 10 to clip the SDF value in the shader)
    /// </summary>
    public enum SEVerticesLayers {
        Original,  // NOT USED FOR RENDERING, RESERVED SPACE
        FloorReflection_Back,
        Shadow,
        Glow_Back,
        Outline,
        Face,
        Glow_Front,
        FloorReflection_Front,
        length
    }
}
