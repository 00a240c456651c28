-- The catalog database's tables, as AppDbContext maps them, and processedfaces.
CREATE TABLE persons (
    "Id" uuid NOT NULL,
    "PeopleId" bigint,
    "Alias" text,
    "RejectedFaces" text,
    CONSTRAINT "PK_persons" PRIMARY KEY ("Id")
);

CREATE TABLE predictions (
    "Id" uuid NOT NULL,
    "Distance" double precision NOT NULL,
    "PersonId" uuid NOT NULL,
    "FaceId" uuid NOT NULL,
    CONSTRAINT "PK_predictions" PRIMARY KEY ("Id")
);

CREATE TABLE similarclusters (
    "Id" uuid NOT NULL,
    "Time" timestamp with time zone NOT NULL,
    "HashCode" integer NOT NULL,
    CONSTRAINT "PK_similarclusters" PRIMARY KEY ("Id")
);

CREATE TABLE faces (
    "Id" uuid NOT NULL,
    "MediaItemId" bigint NOT NULL,
    "Descriptor" text,
    "FileName" text,
    "Parent" integer NOT NULL,
    "FaceRect" text,
    "Ignore" boolean NOT NULL,
    "DifferenceHash" numeric(20,0) NOT NULL,
    "SimilarClusterId" uuid,
    "PersonId" uuid,
    "Distance" double precision,
    "State" integer NOT NULL,
    CONSTRAINT "PK_faces" PRIMARY KEY ("Id"),
    CONSTRAINT "FK_faces_persons_PersonId" FOREIGN KEY ("PersonId") REFERENCES persons ("Id")
);

CREATE INDEX "IX_faces_PersonId" ON faces ("PersonId");

CREATE TABLE processedfaces (
    id_mediaitem bigint NOT NULL,
    time timestamp
);
