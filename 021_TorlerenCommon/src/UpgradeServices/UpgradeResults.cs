using System;
using System.IO;
using System.Reflection;

namespace Torleren.Common.UpgradeServices
{
    /// <summary>
    /// Represents the results of upgrading a project or referenced assembly.
    /// </summary>
    [Serializable]
    public sealed class UpgradeResults
    {
        readonly UpgradeResult result;
        readonly Stream upgradedProjectConfig;
        readonly AssemblyName[] upgradedReferences;
        readonly UpgradeMessageCollection messages;

        /// <summary>
        /// Private so that instances come only from the three factory methods, which enforce each
        /// result's rules.
        /// </summary>
        UpgradeResults(UpgradeResult result, Stream upgradedProjectConfig, AssemblyName[] upgradedReferences,
            UpgradeMessageCollection messages)
        {
            this.result = result;
            this.upgradedProjectConfig = upgradedProjectConfig;
            this.upgradedReferences = upgradedReferences;
            this.messages = messages;
        }


        /// <summary>
        /// Gets the result of the upgrade operation.
        /// </summary>
        public UpgradeResult Result
        {
            get { return result; }
        }

        /// <summary>
        /// Gets the upgraded project configuration.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If <see cref="Result"/> is <see cref="UpgradeResult.Successful"/> or <see cref="UpgradeResult.NotRequired"/>
        /// this value specifies the configuration of the upgraded project.
        /// </para>
        /// <para>
        /// If <see cref="Result"/> is <see cref="UpgradeResult.Failed"/> this value is undefined.
        /// </para>
        /// </remarks>
        public Stream UpgradedProjectConfig
        {
            get { return upgradedProjectConfig; }
        }

        /// <summary>
        /// Gets the upgraded version of the assembly referenced by the project.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If <see cref="Result"/> is <see cref="UpgradeResult.Successful"/> or <see cref="UpgradeResult.NotRequired"/>
        /// this value specifies the name of the upgraded referenced assembly.
        /// </para>
        /// <para>
        /// If <see cref="Result"/> is <see cref="UpgradeResult.Failed"/> this value is undefined.
        /// </para>
        /// </remarks>
        public AssemblyName[] UpgradedReferenceNames
        {
            get { return upgradedReferences; }
        }

        /// <summary>
        /// Gets the messages encountered whilst upgrading the project or referenced assembly.
        /// </summary>
        public UpgradeMessageCollection Messages
        {
            get { return messages; }
        }


        /// <summary>
        /// Gets an <see cref="UpgradeResults"/> instance, with a result of <see cref="UpgradeResult.Failed"/>, containing
        /// the specified messages.
        /// </summary>
        /// <returns>The instance with the <see cref="UpgradeResult.Failed"/> result.</returns>
        /// <param name="messages">
        /// The messages that led to the failed results.
        /// </param>
        public static UpgradeResults GetFailedResults(UpgradeMessageCollection messages)
        {
            ArgumentCheck.IsNotNull(messages, "messages");
            // A failed result must carry at least one Error-level message.
            ArgumentCheck.IsTrue(messages.Contains(UpgradeMessageLevel.Error), "messages",
                "No errors were reported.");

            // Failed and NotRequired results have no config stream, but always an empty, non-null
            // reference array.
            return new UpgradeResults(UpgradeResult.Failed, null, new AssemblyName[0], messages);
        }

        /// <summary>
        /// Gets an <see cref="UpgradeResults"/> instance, with a result of <see cref="UpgradeResult.NotRequired"/>.
        /// </summary>
        /// <returns>The instance with the <see cref="UpgradeResult.NotRequired"/> result.</returns>
        public static UpgradeResults GetNotRequiredResults()
        {
            // Gets a fresh, empty message collection on every call, so callers never share one.
            return new UpgradeResults(UpgradeResult.NotRequired, null, new AssemblyName[0], new UpgradeMessageCollection());
        }

        /// <summary>
        /// Gets an <see cref="UpgradeResults"/> instance, with a result of <see cref="UpgradeResult.Successful"/>,
        /// specifying the upgraded project config stream, the upgraded reference assembly name and the messages.
        /// </summary>
        /// <returns>The instance with the <see cref="UpgradeResult.Successful"/> result.</returns>
        /// <param name="upgradedProjectConfig">
        /// The upgraded project config stream that resulted from upgrading the project.
        /// </param>
        /// <param name="upgradedReferenceNames">
        /// The upgraded reference assembly names that resulted from upgrading the project's references.
        /// </param>
        /// <param name="messages">
        /// The messages that resulted from upgrading the project.
        /// </param>
        public static UpgradeResults GetSuccessfulResults(Stream upgradedProjectConfig,
            AssemblyName[] upgradedReferenceNames, UpgradeMessageCollection messages)
        {
            // A successful result must have a config stream, reference names and messages, though
            // the reference array may be empty.
            ArgumentCheck.IsNotNull(upgradedProjectConfig, "upgradedProjectConfig");
            ArgumentCheck.IsNotNull(upgradedReferenceNames, "upgradedReferenceNames");
            ArgumentCheck.IsNotNull(messages, "messages");

            return new UpgradeResults(UpgradeResult.Successful, upgradedProjectConfig, upgradedReferenceNames, messages);
        }
    }
}
