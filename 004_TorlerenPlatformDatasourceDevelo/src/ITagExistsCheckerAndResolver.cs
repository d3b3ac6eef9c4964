namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// A service that both checks that tags exist and resolves their definitions.
    /// </summary>
    public interface ITagExistsCheckerAndResolver : ITagExistsChecker, ITagDefinitionResolver
    {
    }
}
