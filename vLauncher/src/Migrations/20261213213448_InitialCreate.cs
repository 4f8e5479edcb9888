/*
 * Creates the launcher's database schema, with TEXT and INTEGER column types as SQLite uses them,
 * and with every table keyed by a string Id. Up creates five entity tables, then two join tables
 * for the many-to-many links, then an index for each foreign key column not already led by a
 * primary key. Tables are created so that each referenced table exists before any table pointing
 * at it. Down drops them in the opposite dependency order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace vLauncher.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each group carries a Subversion server address and credentials. It points at no
            // other table, so it can be created first.
            migrationBuilder.CreateTable(
                name: "Groups",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    SvnServerUri = table.Column<string>(type: "TEXT", nullable: true),
                    SvnUsername = table.Column<string>(type: "TEXT", nullable: true),
                    SvnPassword = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Groups", x => x.Id);
                });

            // Applications and UserProfiles reference this table, so it must exist before them.
            // Href and LocalPath are nullable, so a row can hold either one alone.
            migrationBuilder.CreateTable(
                name: "Images",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Href = table.Column<string>(type: "TEXT", nullable: true),
                    LocalPath = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Images", x => x.Id);
                });

            // Every token column is required, and the expiry DateTime is stored as TEXT. No other
            // table points here.
            migrationBuilder.CreateTable(
                name: "Tokens",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    AccessToken = table.Column<string>(type: "TEXT", nullable: false),
                    IdentityToken = table.Column<string>(type: "TEXT", nullable: false),
                    RefreshToken = table.Column<string>(type: "TEXT", nullable: false),
                    ExpiryTime = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tokens", x => x.Id);
                });

            // Only FriendlyName and RepoName are required besides the key. Locked is stored as
            // INTEGER, and FeatureLevel as the enum's integer value.
            migrationBuilder.CreateTable(
                name: "Applications",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    FriendlyName = table.Column<string>(type: "TEXT", nullable: false),
                    Subtitle = table.Column<string>(type: "TEXT", nullable: true),
                    RepoName = table.Column<string>(type: "TEXT", nullable: false),
                    PreviewImageId = table.Column<string>(type: "TEXT", nullable: true),
                    Locked = table.Column<bool>(type: "INTEGER", nullable: false),
                    FeatureLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    InstallPath = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Applications", x => x.Id);
                    // No onDelete is given, so deleting an image is not cascaded to the
                    // applications that show it.
                    table.ForeignKey(
                        name: "FK_Applications_Images_PreviewImageId",
                        column: x => x.PreviewImageId,
                        principalTable: "Images",
                        principalColumn: "Id");
                });

            // IsActive marks the profile in use; the sign-in tests expect at most one row with it
            // set.
            migrationBuilder.CreateTable(
                name: "UserProfiles",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    ProfileName = table.Column<string>(type: "TEXT", nullable: false),
                    ProfileImageId = table.Column<string>(type: "TEXT", nullable: true),
                    BackgroundImageId = table.Column<string>(type: "TEXT", nullable: true),
                    NextcloudUsername = table.Column<string>(type: "TEXT", nullable: true),
                    NextcloudPassword = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserProfiles", x => x.Id);
                    // Two separate keys into Images, one for the profile picture and one for the
                    // background, both optional and neither cascading.
                    table.ForeignKey(
                        name: "FK_UserProfiles_Images_BackgroundImageId",
                        column: x => x.BackgroundImageId,
                        principalTable: "Images",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_UserProfiles_Images_ProfileImageId",
                        column: x => x.ProfileImageId,
                        principalTable: "Images",
                        principalColumn: "Id");
                });

            // Links applications and groups many to many; a row is one membership of an
            // application in a group.
            migrationBuilder.CreateTable(
                name: "GroupTelnoriaApplication",
                columns: table => new
                {
                    ApplicationsId = table.Column<string>(type: "TEXT", nullable: false),
                    GroupsId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows each application and group pair only once.
                    table.PrimaryKey("PK_GroupTelnoriaApplication", x => new { x.ApplicationsId, x.GroupsId });
                    // Both keys cascade, so deleting an application or a group also removes its
                    // link rows.
                    table.ForeignKey(
                        name: "FK_GroupTelnoriaApplication_Applications_ApplicationsId",
                        column: x => x.ApplicationsId,
                        principalTable: "Applications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_GroupTelnoriaApplication_Groups_GroupsId",
                        column: x => x.GroupsId,
                        principalTable: "Groups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links user profiles and groups many to many, with the profile in MembersId.
            migrationBuilder.CreateTable(
                name: "GroupUserProfile",
                columns: table => new
                {
                    GroupsId = table.Column<string>(type: "TEXT", nullable: false),
                    MembersId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Each profile and group pair can appear only once; deleting either side
                    // cascades to its link rows.
                    table.PrimaryKey("PK_GroupUserProfile", x => new { x.GroupsId, x.MembersId });
                    table.ForeignKey(
                        name: "FK_GroupUserProfile_Groups_GroupsId",
                        column: x => x.GroupsId,
                        principalTable: "Groups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_GroupUserProfile_UserProfiles_MembersId",
                        column: x => x.MembersId,
                        principalTable: "UserProfiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes the optional image key, so finding the applications that use an image needs
            // no full scan.
            migrationBuilder.CreateIndex(
                name: "IX_Applications_PreviewImageId",
                table: "Applications",
                column: "PreviewImageId");

            // The primary key already begins with ApplicationsId, so only GroupsId needs an index
            // of its own for lookups by group.
            migrationBuilder.CreateIndex(
                name: "IX_GroupTelnoriaApplication_GroupsId",
                table: "GroupTelnoriaApplication",
                column: "GroupsId");

            // For the same reason, GroupsId is covered by the key and only MembersId gets an
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_GroupUserProfile_MembersId",
                table: "GroupUserProfile",
                column: "MembersId");

            // Both image keys of UserProfiles get their own index.
            migrationBuilder.CreateIndex(
                name: "IX_UserProfiles_BackgroundImageId",
                table: "UserProfiles",
                column: "BackgroundImageId");

            migrationBuilder.CreateIndex(
                name: "IX_UserProfiles_ProfileImageId",
                table: "UserProfiles",
                column: "ProfileImageId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The join tables go first because they reference Applications, Groups and
            // UserProfiles, and dropping those first would break the keys.
            migrationBuilder.DropTable(
                name: "GroupTelnoriaApplication");

            migrationBuilder.DropTable(
                name: "GroupUserProfile");

            migrationBuilder.DropTable(
                name: "Tokens");

            // Applications is dropped before Images, which it references.
            migrationBuilder.DropTable(
                name: "Applications");

            migrationBuilder.DropTable(
                name: "Groups");

            migrationBuilder.DropTable(
                name: "UserProfiles");

            // Images goes last, since both Applications and UserProfiles pointed at it.
            migrationBuilder.DropTable(
                name: "Images");
        }
    }
}
