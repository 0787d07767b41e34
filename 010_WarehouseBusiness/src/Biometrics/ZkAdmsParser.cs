using System;
using System.Collections.Generic;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// An attendance line read from the terminal.
    /// </summary>
    public sealed class ZkAttendance
    {
        /// <summary>
        /// ID of enrollment in the terminal.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// The attendance moment as the terminal reported it, which may differ from the server
        /// clock.
        /// </summary>
        public DateTime At { get; set; }

        public int Status { get; set; }

        public int VerifyMode { get; set; }
    }

    public sealed class ZkUser
    {
        public string UserId { get; set; }

        public string Name { get; set; }

        public string Card { get; set; }
    }

    public sealed class ZkTemplate
    {
        public string UserId { get; set; }

        /// <summary>
        /// 0..9: the finger.
        /// </summary>
        public int Finger { get; set; }

        public string Format { get; set; }

        public string Data { get; set; }
    }

    /// <summary>
    /// Operation log of the terminal: the users and templates it reported.
    /// </summary>
    public sealed class ZkOperLog
    {
        /// <summary>
        /// Users and templates are kept apart, even when both belong to the same reported user.
        /// </summary>
        public List<ZkUser> Users { get; } = new List<ZkUser>();

        public List<ZkTemplate> Templates { get; } = new List<ZkTemplate>();

        /// <summary>
        /// How many lines were read.
        /// </summary>
        public int Lines { get; set; }
    }

    public sealed class ZkCommandReply
    {
        public long Id { get; set; }

        /// <summary>
        /// Return code of the terminal; zero or more is treated as success when answering a
        /// command.
        /// </summary>
        public int Return { get; set; }

        public string Command { get; set; }
    }
}
