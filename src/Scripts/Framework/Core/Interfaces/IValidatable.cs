namespace BrataRen.Framework.Core
{
    public interface IValidatable
    {
        /// <summary>
        /// Called when the creator of the object wants to simply answer the question 'Is the
        /// current state of this object are valid and can continue to handle the operations
        /// that will be triggered in the upcoming code.
        /// </summary>
        /// <returns>Returns true if the current object state is valid to proceed the operations,
        /// false otherwise.</returns>
        bool Validate();
    }
}
