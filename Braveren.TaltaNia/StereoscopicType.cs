namespace Braveren.TaltaNia
{
    /// <summary>
    /// Stereoscopic information
    /// </summary>
    public enum StereoscopicType
    {
        /// <summary>
        /// Each mode except None has a matching CrossEyed variant, so both members of a pair must
        /// be handled together.
        /// </summary>
        None,
        Anaglyph,
        Anaglyph_CrossEyed,
        SBS_100,
        SBS_100_CrossEyed,
        SBS_50,
        SBS_50_CrossEyed,
        TAB_100,
        TAB_100_CrossEyed,
        TAB_50,
        TAB_50_CrossEyed,
        Field_50,
        Field_50_CrossEyed,
        MultiStream,
        MultiStream_CrossEyed,
        // the names the video format presets (ElromexTools) use
        Undefined = None,
        SideBySdie = SBS_100,
    }
}
