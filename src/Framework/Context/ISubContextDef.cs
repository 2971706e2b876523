namespace BrataRen.Framework.Context
{
    /// <summary>
    /// Each sub-context definition implements this. Init is where initializers of the context are
    /// synchronized. Validate may be called again after other code has changed the context, so each
    /// call rechecks the whole configuration.
    /// </summary>
    public interface ISubContextDef
    {
        /// <summary>
        /// Called when the creator of the context wants to request creation of the context
        /// service.
        /// This is mostly used to synchronize initializers of the context, for example framework
        /// and other packages may use contexts like ServicesInitializer and IAPServicesInitializer
        /// where game specific settings are hold by the context user (in this case, the game).
        /// </summary>
        void Init();

        /// <summary>
        /// Validates that the context operations are valid to produce the requested
        /// service.
        /// 
        /// This is another chance to revalidate all the configuration in case the context
        /// have been minipulated by another part of the code base.
        /// </summary>
        /// <param name="i_notValidatedReason">A string reason holder that can be passed out
        /// to the caller in order to log.</param>
        /// <returns>Result of the validation, true if passed false otherwise.</returns>
        bool Validate(out string i_notValidatedReason);
    }
}
